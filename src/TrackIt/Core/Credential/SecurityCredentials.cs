using System;

namespace TrackIt.Core.Credential
{
    /// <summary>
    /// Who is acting: the technician of an open client session.
    /// </summary>
    [Serializable]
    public class SecurityCredentials
    {
        public SecurityCredentials(int technicianId, string login, string fullName)
        {
            TechnicianId = technicianId;
            Login = login;
            FullName = fullName;
        }

        public int TechnicianId { get; private set; }

        public string Login { get; private set; }

        /// <summary>
        /// Gets the name the technician signed in with, recorded as the author of changes.
        /// </summary>
        public string PrincipalName
        {
            get { return Login; }
        }

        public string FullName { get; private set; }
    }
}
