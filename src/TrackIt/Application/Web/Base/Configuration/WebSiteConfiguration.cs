using TrackIt.Core.Configuration;

namespace TrackIt.Application.Web.Base.Configuration
{
    /// <summary>
    /// Settings of the web site itself (App_Data/Configuration/TrackIt.Application.Web.Base.xml):
    /// where the online help and the support site are, and the copyright notice.
    /// </summary>
    public class WebSiteConfiguration : ConfigurationDataHandler
    {
        public const string ConfigurationLocatorKey = "TrackIt.Application.Web.Base";

        public WebSiteConfiguration()
            : base(ConfigurationLocatorKey)
        {
            OnlineHelpUrl = Read("onlineHelpUrl");
            MobileOnlineHelpUrl = Read("mobileOnlineHelpUrl");
            SupportWebSiteUrl = Read("supportWebSiteUrl");
            CopyrightMessage = Read("copyrightMessage");
        }

        /// <summary>
        /// Gets the address of the online help.
        /// </summary>
        public string OnlineHelpUrl { get; private set; }

        /// <summary>
        /// Gets the address of the online help of the mobile pages.
        /// </summary>
        public string MobileOnlineHelpUrl { get; private set; }

        /// <summary>
        /// Gets the address of the support site's page for an error; {0} is the error's id.
        /// </summary>
        public string SupportWebSiteUrl { get; private set; }

        /// <summary>
        /// Gets the copyright notice; {0} is the current year.
        /// </summary>
        public string CopyrightMessage { get; private set; }

        private string Read(string name)
        {
            var parameter = ComponentRootSection.GetStringParameter(name);
            return parameter == null ? string.Empty : parameter.Value;
        }
    }
}
