namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// Whether an asset is in use or retired.
    /// </summary>
    public enum AssetStateType
    {
        Active = 0,
        Retired = 1,
    }
}
