namespace TrackIt.Core.ServiceManagement
{
    /// <summary>
    /// The names of the program's background services.
    /// </summary>
    public static class ServicesNames
    {
        public const string WorkOrderMonitor = "WorkOrderMonitor";

        public const string AssetMonitor = "AssetMonitor";
    }
}
