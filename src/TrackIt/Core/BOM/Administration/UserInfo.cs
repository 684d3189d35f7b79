using System;

namespace TrackIt.Core.BOM.Administration
{
    /// <summary>
    /// A user as a record names them.
    /// </summary>
    [Serializable]
    public class UserInfo
    {
        public UserInfo()
        {
        }

        public UserInfo(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; set; }
    }
}
