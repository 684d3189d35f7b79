namespace TrackIt.Core.BOM
{
    /// <summary>
    /// The kinds of user-defined fields a record carries, each kept in a list of its own.
    /// </summary>
    public enum UserDefinedFieldType
    {
        Asset = 0,
        Text = 1,
        Date = 2,
        Numeric = 3,
        Int = 4,
        /// <summary>Another name for <see cref="Int"/>.</summary>
        Integer = Int,
        Lookup = 5,
    }
}
