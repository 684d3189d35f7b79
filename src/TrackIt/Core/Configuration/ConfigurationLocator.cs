namespace TrackIt.Core.Configuration
{
    /// <summary>
    /// Names one settings document by its key.
    /// </summary>
    public class ConfigurationLocator
    {
        public ConfigurationLocator(string key)
        {
            Key = key;
        }

        public string Key { get; private set; }
    }
}
