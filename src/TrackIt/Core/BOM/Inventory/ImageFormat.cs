namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// The picture formats asset graphics are kept in.
    /// </summary>
    public enum ImageFormat
    {
        Png = 0,
        Gif = 1,
        Jpeg = 2,
        Icon = 3,
    }
}
