using TrackIt.Core.Credential;

namespace TrackIt.Business.ChangeManagement
{
    /// <summary>
    /// Hands out the change management business service.
    /// </summary>
    public static class ChangeManagementFactory
    {
        public static ChangeManagement GetInstance(SecurityCredentials credentials)
        {
            return new ChangeManagement(credentials);
        }
    }
}
