namespace TrackIt.Core.SessionManagement
{
    /// <summary>
    /// What a sign-in gives: who, how, from where, and into which application.
    /// </summary>
    public class LoginInfo
    {
        public string ApplicationName { get; set; }

        public string LoginName { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the Windows account, for a Windows sign-in.
        /// </summary>
        public string DomainUser { get; set; }

        public AuthenticationType AuthenticationType { get; set; }

        public string ComputerName { get; set; }

        /// <summary>
        /// Gets or sets whether an open session of the technician is closed by this sign-in.
        /// </summary>
        public bool CloseExistingSession { get; set; }
    }
}
