namespace TrackIt.Core.Configuration
{
    /// <summary>
    /// One attribute of a settings parameter.
    /// </summary>
    public class ConfigurationAttribute
    {
        public ConfigurationAttribute(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public string Value { get; private set; }
    }
}
