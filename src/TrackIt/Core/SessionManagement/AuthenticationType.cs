namespace TrackIt.Core.SessionManagement
{
    /// <summary>
    /// How a technician proves who they are.
    /// </summary>
    public enum AuthenticationType
    {
        /// <summary>Login and password.</summary>
        CredentialBasedAuthentication,

        /// <summary>The Windows account the technician is signed in to.</summary>
        WindowsAuthentication,
    }
}
