using System;
using TrackIt.Core.Credential;

namespace TrackIt.Core.ServiceManagement
{
    /// <summary>
    /// The service management client: talks to the service that runs the background services
    /// and commands the workstations.
    /// </summary>
    public class ServiceManagement : IDisposable
    {
        public ServiceManagement(SecurityCredentials credentials)
        {
            Credentials = credentials;
        }

        protected SecurityCredentials Credentials { get; private set; }

        /// <summary>
        /// Gets the machine the service runs on, this one.
        /// </summary>
        public string Host
        {
            get { return Environment.MachineName; }
        }

        public void Dispose()
        {
        }
    }
}
