using System;

namespace TrackIt.Core.BOM.Administration
{
    /// <summary>
    /// A department as a record names it.
    /// </summary>
    [Serializable]
    public class DepartmentInfo
    {
        public DepartmentInfo()
        {
        }

        public DepartmentInfo(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
    }
}
