namespace TrackIt.Core.BOM
{
    /// <summary>
    /// The kind of value a change log entry holds.
    /// </summary>
    public enum DbChangeLogDataType
    {
        Int,
        NVarChar,
        Text,
        Date,
    }
}
