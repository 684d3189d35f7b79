using System;
using TrackIt.Core.Credential;

namespace TrackIt.Business.HelpDesk
{
    /// <summary>
    /// The help desk business service.
    /// </summary>
    public class HelpDesk : IDisposable
    {
        public HelpDesk(SecurityCredentials credentials)
        {
            Credentials = credentials;
        }

        protected SecurityCredentials Credentials { get; private set; }

        /// <summary>
        /// Gets the help desk settings.
        /// </summary>
        public static HelpDeskConfigurationManager ConfigurationManager
        {
            get { return new HelpDeskConfigurationManager(); }
        }

        public void Dispose()
        {
        }
    }
}
