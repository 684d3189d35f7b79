namespace TrackIt.Core.Configuration
{
    /// <summary>
    /// Hands out the configuration service.
    /// </summary>
    public static class ConfigurationFactory
    {
        public static Configuration GetInstance()
        {
            return new Configuration();
        }
    }
}
