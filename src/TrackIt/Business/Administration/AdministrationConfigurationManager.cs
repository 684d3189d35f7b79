using System.Configuration;
using System.Net.Configuration;
using System.Net.Mail;
using TrackIt.Core.Configuration;

namespace TrackIt.Business.Administration
{
    /// <summary>
    /// The administration settings (App_Data/Configuration/TrackIt.Business.Administration.xml)
    /// and the outgoing mail settings of Web.config.
    /// </summary>
    public class AdministrationConfigurationManager
    {
        public const string ConfigurationLocatorKey = "TrackIt.Business.Administration";

        /// <summary>
        /// Gets whether e-mail addresses typed in are checked, and the pattern they must match.
        /// </summary>
        public EmailAddressValidationConfiguration EmailAddressValidationConfiguration
        {
            get
            {
                var settings = new SettingsFile(ConfigurationLocatorKey);
                return new EmailAddressValidationConfiguration(settings.GetBoolean("EmailAddressValidation", "enabled", false),
                                                               settings.GetString("EmailAddressValidation", "pattern", string.Empty));
            }
        }

        /// <summary>
        /// Gets where outgoing mail goes: the mail server of Web.config's mailSettings, or its
        /// pickup folder when mail is dropped there.
        /// </summary>
        public SmtpConfiguration SmtpConfiguration
        {
            get
            {
                var section = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
                string hostName = null;
                if (section != null)
                {
                    hostName = section.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory
                        ? section.SpecifiedPickupDirectory.PickupDirectoryLocation
                        : section.Network.Host;
                }
                return new SmtpConfiguration(hostName);
            }
        }

        /// <summary>
        /// Gets the address of the survey administrators are invited to, empty when there is none.
        /// </summary>
        public string SurveyUrl
        {
            get { return new SettingsFile(ConfigurationLocatorKey).GetString("Survey", "url", string.Empty); }
        }

        /// <summary>
        /// Gets the preferences of the technician with the login.
        /// </summary>
        public TechnicianPreferencesConfiguration GetTechnicianPreferencesConfiguration(string login)
        {
            return new TechnicianPreferencesConfiguration(login);
        }
    }
}
