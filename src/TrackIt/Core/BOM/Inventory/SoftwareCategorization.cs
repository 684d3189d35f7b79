namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// How a technician has classed an installed program or file.
    /// </summary>
    public enum SoftwareCategorization
    {
        Uncategorized = 0,
        Authorized = 1,
        Unauthorized = 2,
        Ignored = 3,
    }
}
