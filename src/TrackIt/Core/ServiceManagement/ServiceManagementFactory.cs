using TrackIt.Core.Credential;

namespace TrackIt.Core.ServiceManagement
{
    /// <summary>
    /// Hands out the service management client.
    /// </summary>
    public static class ServiceManagementFactory
    {
        public static ServiceManagement GetInstance(SecurityCredentials credentials)
        {
            return new ServiceManagement(credentials);
        }
    }
}
