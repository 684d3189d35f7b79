namespace TrackIt.Core.Localization
{
    /// <summary>
    /// A label looked up by its id.
    /// </summary>
    public class LocalizedMetadata
    {
        public LocalizedMetadata(int id, string label)
        {
            Id = id;
            Label = label;
        }

        public int Id { get; private set; }

        public string Label { get; private set; }

        /// <summary>
        /// Gets the field's default value, as the settings file TrackIt.Core.Localization gives it
        /// in its section DefaultValues by label id.
        /// </summary>
        public Metadata Metadata
        {
            get
            {
                var settings = new TrackIt.Core.Configuration.SettingsFile(Localizer.MetadataConfigurationLocatorKey);
                return new Metadata(settings.GetString("DefaultValues", Id.ToString(System.Globalization.CultureInfo.InvariantCulture), null));
            }
        }
    }
}
