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
    }
}
