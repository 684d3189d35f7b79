namespace TrackIt.Core.Localization
{
    /// <summary>
    /// What is known of a field besides its label: the value a new record gets in it, if any.
    /// </summary>
    public class Metadata
    {
        public Metadata(string defaultValue)
        {
            DefaultValue = defaultValue;
        }

        public string DefaultValue { get; private set; }
    }
}
