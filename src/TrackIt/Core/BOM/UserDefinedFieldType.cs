namespace TrackIt.Core.BOM
{
    /// <summary>
    /// The kind of value a user-defined field holds.
    /// </summary>
    public enum UserDefinedFieldType
    {
        Text,
        Date,
        Numeric,
        Int,
        Lookup,
    }
}
