namespace TrackIt.Core.Configuration
{
    /// <summary>
    /// Base of the classes that read one component's settings file.
    /// </summary>
    public abstract class ConfigurationDataHandler
    {
        protected ConfigurationDataHandler(string locatorKey)
        {
            ComponentRootSection = new ConfigurationSection(Configuration.Load(ConfigurationLocatorFactory.GetRampConfigurationLocator(locatorKey)));
        }

        /// <summary>
        /// Gets the root section of the component's settings file.
        /// </summary>
        protected ConfigurationSection ComponentRootSection { get; private set; }
    }
}
