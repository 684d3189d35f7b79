// Stand-in for the audit and merge service (see AuditMergeServer.cs): one request it took.
using System.Collections.Generic;

namespace AuditMergeService
{
    /// <summary>
    /// A request the stand-in audit service took, and its state.
    /// </summary>
    public class AuditMergeRequest
    {
        public int Id { get; set; }

        public List<int> AssetIds { get; set; }

        public string State { get; set; }

        public string LogFile { get; set; }
    }
}
