namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// Whether a status counts as open or closed work.
    /// </summary>
    public enum WorkOrderSystemStatus
    {
        Open = 1,
        Closed = 2,
    }
}
