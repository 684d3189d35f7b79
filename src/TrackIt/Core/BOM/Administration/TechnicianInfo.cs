using System;

namespace TrackIt.Core.BOM.Administration
{
    /// <summary>
    /// What identifies a technician: id, login and name. A technician named only by name, as
    /// the client sends one, has id 0 until it is looked up.
    /// </summary>
    [Serializable]
    public class TechnicianInfo
    {
        public TechnicianInfo()
        {
        }

        public TechnicianInfo(string name)
        {
            Name = name;
        }

        public TechnicianInfo(int id, string login, string name)
        {
            Id = id;
            Login = login;
            Name = name;
        }

        public int Id { get; set; }

        public string Login { get; set; }

        public string Name { get; set; }
    }
}
