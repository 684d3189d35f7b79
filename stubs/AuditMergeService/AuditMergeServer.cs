// Stand-in for the audit and merge service that the program's service management talks to.
// The real service commands workstations (it sends audit agents out and merges the audit
// files they return into the database); these machines have none. This stand-in takes the
// requests, numbers them, keeps their state in memory, writes a log file for each, and counts
// the audit files waiting in its inbox folder; it audits and merges nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AuditMergeService
{
    /// <summary>
    /// The service's requests, shared by every caller in the process.
    /// </summary>
    public static class AuditMergeServer
    {
        public const string StateQueued = "Queued";
        public const string StateCancelled = "Cancelled";

        private static readonly object SyncRoot = new object();
        private static readonly Dictionary<int, AuditMergeRequest> Requests = new Dictionary<int, AuditMergeRequest>();
        private static int _lastRequestId;

        /// <summary>
        /// Gets or sets the folder the service keeps its inbox and logs in.
        /// </summary>
        public static string DataFolder { get; set; }

        /// <summary>
        /// Takes a request to audit the assets (none for a merge of the inbox) and gives its id.
        /// </summary>
        public static int Submit(IEnumerable<int> assetIds, string requestedBy)
        {
            lock (SyncRoot)
            {
                var request = new AuditMergeRequest
                {
                    Id = ++_lastRequestId,
                    AssetIds = assetIds == null ? new List<int>() : assetIds.ToList(),
                    State = StateQueued,
                    // Request ids start again with the process, so the log's name is made unique.
                    LogFile = Path.Combine(Directory.CreateDirectory(Path.Combine(DataFolder, "MergeLogs")).FullName,
                                           string.Format("merge-{0}-{1:N}.log", _lastRequestId, Guid.NewGuid())),
                };
                Requests[request.Id] = request;
                WriteLog(request, request.AssetIds.Count == 0
                    ? string.Format("Merge of the audit inbox requested by {0}; {1} audit file(s) waiting.", requestedBy, InboxFiles().Length)
                    : string.Format("Audit of asset(s) {0} requested by {1}.", string.Join(", ", request.AssetIds), requestedBy));
                return request.Id;
            }
        }

        /// <summary>
        /// Gets the request with the id; throws when the service never took it.
        /// </summary>
        public static AuditMergeRequest Get(int requestId)
        {
            lock (SyncRoot)
            {
                AuditMergeRequest request;
                if (!Requests.TryGetValue(requestId, out request))
                {
                    throw new KeyNotFoundException(string.Format("The audit service has no request {0}.", requestId));
                }
                return request;
            }
        }

        /// <summary>
        /// Gets the audit files waiting to be merged.
        /// </summary>
        public static string[] InboxFiles()
        {
            var inbox = Directory.CreateDirectory(Path.Combine(DataFolder, "AuditInbox")).FullName;
            return Directory.GetFiles(inbox);
        }

        public static void StopTracking(int requestId)
        {
            lock (SyncRoot)
            {
                WriteLog(Get(requestId), "Progress tracking stopped.");
            }
        }

        /// <summary>
        /// Cancels every request still queued.
        /// </summary>
        public static void CancelQueued()
        {
            lock (SyncRoot)
            {
                foreach (var request in Requests.Values.Where(r => r.State == StateQueued))
                {
                    request.State = StateCancelled;
                    WriteLog(request, "Request cancelled.");
                }
            }
        }

        private static void WriteLog(AuditMergeRequest request, string line)
        {
            System.IO.File.AppendAllText(request.LogFile, string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}{2}", DateTime.Now, line, Environment.NewLine));
        }
    }
}
