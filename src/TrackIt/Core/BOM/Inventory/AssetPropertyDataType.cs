namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// The kind of value a hardware property holds, which tells how it is shown and edited.
    /// </summary>
    public enum AssetPropertyDataType
    {
        String = 0,
        Size = 1,
        Capacity = 2,
        Speed = 3,
        NetworkSpeed = 4,
        PrinterSpeed = 5,
        PrinterResolution = 6,
        Seconds = 7,
        Boolean = 8,
        Numeric = 9,
        FixedEnumeration = 10,
        VariableEnumeration = 11,
        Bool = 12,
        ChangeState = 13,
    }
}
