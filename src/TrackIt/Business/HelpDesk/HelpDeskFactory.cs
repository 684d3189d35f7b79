using TrackIt.Core.Credential;

namespace TrackIt.Business.HelpDesk
{
    /// <summary>
    /// Hands out the help desk business service.
    /// </summary>
    public static class HelpDeskFactory
    {
        public static HelpDesk GetInstance(SecurityCredentials credentials)
        {
            return new HelpDesk(credentials);
        }
    }
}
