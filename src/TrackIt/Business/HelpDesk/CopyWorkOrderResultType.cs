namespace TrackIt.Business.HelpDesk
{
    /// <summary>
    /// How copying a work order ended.
    /// </summary>
    public enum CopyWorkOrderResultType
    {
        Success,
        Unexpected,
        SourceWorkOrderLocked,
        WorkOrderMissing,
        IncidentLocked,
    }
}
