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

        /// <summary>
        /// Gets or sets the id of the user.
        /// </summary>
        public int Id { get; set; }

        public string FullName { get; set; }
    }
}
