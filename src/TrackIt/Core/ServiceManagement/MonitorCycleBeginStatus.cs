namespace TrackIt.Core.ServiceManagement
{
    /// <summary>
    /// The outcome of asking a monitor for a cycle.
    /// </summary>
    public enum MonitorCycleBeginStatus
    {
        Success = 0,
        UnknownService = 2,
    }
}
