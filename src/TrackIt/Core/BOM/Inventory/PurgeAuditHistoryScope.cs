namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// Which assets an audit history purge takes.
    /// </summary>
    public enum PurgeAuditHistoryScope
    {
        RowsSelected = 0,
        AllOnGridView = 1,
        AllMatchingCriteria = 2,
    }
}
