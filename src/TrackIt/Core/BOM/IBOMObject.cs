namespace TrackIt.Core.BOM
{
    /// <summary>
    /// An object of the object model that is stored under its own id.
    /// </summary>
    public interface IBOMObject
    {
        /// <summary>
        /// Gets or sets the id; zero until the object is first stored.
        /// </summary>
        int Id { get; set; }
    }
}
