namespace TrackIt.Core.Configuration
{
    /// <summary>
    /// Reads the values of one section of a component's settings file, with defaults for values
    /// the file leaves out.
    /// </summary>
    public class SettingsFile : ConfigurationDataHandler
    {
        public SettingsFile(string locatorKey)
            : base(locatorKey)
        {
        }

        /// <summary>
        /// Gets a text value of a section; a missing section or value gives the default.
        /// </summary>
        public string GetString(string section, string name, string defaultValue)
        {
            var parameter = ComponentRootSection.GetSubsection(section).GetStringParameter(name);
            return parameter == null ? defaultValue : parameter.Value;
        }

        /// <summary>
        /// Gets a true/false value of a section, in any casing; anything else gives the default.
        /// </summary>
        public bool GetBoolean(string section, string name, bool defaultValue)
        {
            bool value;
            return bool.TryParse(GetString(section, name, null), out value) ? value : defaultValue;
        }
    }
}
