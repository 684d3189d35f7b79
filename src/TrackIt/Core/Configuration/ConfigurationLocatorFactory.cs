namespace TrackIt.Core.Configuration
{
    /// <summary>
    /// Builds the locators of the settings documents.
    /// </summary>
    public static class ConfigurationLocatorFactory
    {
        /// <summary>
        /// Gets the locator of a component's settings file, App_Data/Configuration/{key}.xml.
        /// </summary>
        public static ConfigurationLocator GetRampConfigurationLocator(string key)
        {
            return new ConfigurationLocator(key);
        }

        /// <summary>
        /// Gets the locator of a component's settings for one host, "{key}.{host}".
        /// </summary>
        public static ConfigurationLocator GetRampConfigurationLocator(string key, string host)
        {
            return new ConfigurationLocator(key + "." + host);
        }

        /// <summary>
        /// Gets the locator of a technician's preferences section.
        /// </summary>
        public static ConfigurationLocator GetTechnicianPreferencesLocator(string login)
        {
            return new ConfigurationLocator("TechnicianPreferences." + login);
        }
    }
}
