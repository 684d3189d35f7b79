using System;
using System.Collections.Generic;
using AuditMergeService;
using TrackIt.Core.Credential;
using TrackIt.Utility.Common;

namespace TrackIt.Core.ServiceManagement
{
    /// <summary>
    /// Talks to the program's background services: the audit and merge service that audits
    /// workstations and merges their audit files, and the monitors.
    /// </summary>
    public class ServiceManagement : IDisposable
    {
        public ServiceManagement(SecurityCredentials credentials)
        {
            Credentials = credentials;
            AuditMergeServer.DataFolder = ApplicationFolders.AppData;
        }

        protected SecurityCredentials Credentials { get; private set; }

        /// <summary>
        /// Gets the machine the service runs on, this one.
        /// </summary>
        public string Host
        {
            get { return Environment.MachineName; }
        }

        /// <summary>
        /// Asks for the assets to be audited and their audits merged; gives the request id.
        /// </summary>
        public int RequestAuditMergeAssets(List<int> assetIds, bool trackProgress)
        {
            return AuditMergeServer.Submit(assetIds, RequestedBy);
        }

        /// <summary>
        /// Asks for the audit files waiting in the inbox to be merged; gives the request id.
        /// </summary>
        public int RequestMerge(bool trackProgress)
        {
            return AuditMergeServer.Submit(null, RequestedBy);
        }

        public MergeRequestProgress RequestMergeProgress(int mergeRequestId)
        {
            var request = AuditMergeServer.Get(mergeRequestId);
            var waiting = request.AssetIds.Count == 0 ? AuditMergeServer.InboxFiles().Length : request.AssetIds.Count;
            return new MergeRequestProgress
            {
                FileBeingMerged = null,
                NumberOfFilesLeftToMerge = request.State == AuditMergeServer.StateQueued ? waiting : 0,
                FilesFailed = 0,
                FilesMerged = 0,
                FilesSkipped = request.State == AuditMergeServer.StateCancelled ? waiting : 0,
                RequestState = request.State,
                LogFile = request.LogFile,
            };
        }

        public void RequestStopProgressTracking(int mergeRequestId)
        {
            AuditMergeServer.StopTracking(mergeRequestId);
        }

        /// <summary>
        /// Cancels the merge requests not yet done.
        /// </summary>
        public void CancelMergeRequest()
        {
            AuditMergeServer.CancelQueued();
        }

        /// <summary>
        /// Asks the named monitor to run a cycle now.
        /// </summary>
        public MonitorCycleBeginStatus BeginMonitoringCycle(string serviceName)
        {
            return MonitorServer.BeginCycle(serviceName, RequestedBy) ? MonitorCycleBeginStatus.Success : MonitorCycleBeginStatus.UnknownService;
        }

        public void Dispose()
        {
        }

        private string RequestedBy
        {
            get { return Credentials == null ? string.Empty : Credentials.FullName; }
        }
    }
}
