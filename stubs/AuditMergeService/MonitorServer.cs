// Stand-in for the program's monitor service, a program of its own that watches the assets and
// runs a monitoring cycle when asked; these machines lack it. It takes a request for a cycle of a
// monitor it knows and logs it under App_Data/MonitorLogs; it monitors nothing.
using System;
using System.IO;

namespace AuditMergeService
{
    /// <summary>
    /// The monitors' cycle requests.
    /// </summary>
    public static class MonitorServer
    {
        public const string AssetMonitor = "AssetMonitor";

        /// <summary>
        /// Takes a request for a cycle of the named monitor; false when there is no such monitor.
        /// </summary>
        public static bool BeginCycle(string serviceName, string requestedBy)
        {
            if (serviceName != AssetMonitor)
            {
                return false;
            }
            var folder = Directory.CreateDirectory(Path.Combine(AuditMergeServer.DataFolder, "MonitorLogs")).FullName;
            File.AppendAllText(Path.Combine(folder, serviceName + ".log"),
                string.Format("{0:yyyy-MM-dd HH:mm:ss} Cycle requested by {1}.{2}", DateTime.Now, requestedBy, Environment.NewLine));
            return true;
        }
    }
}
