namespace TrackIt.Core.BOM
{
    /// <summary>
    /// What a change log entry records: a value set on a new record, changed, or removed.
    /// </summary>
    public enum InsertUpdateDeleteCodeType
    {
        Insert,
        Update,
        Delete,
    }
}
