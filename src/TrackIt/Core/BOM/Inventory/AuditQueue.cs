using System;

namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// A request in the audit queue: the asset to audit or merge, and what the audit service
    /// reported about it.
    /// </summary>
    [Serializable]
    public class AuditQueue : IBOMObject
    {
        public int Id { get; set; }

        public int AssetId { get; set; }

        /// <summary>
        /// Gets or sets what the request is: an audit, a merge or an audit history purge.
        /// </summary>
        public string RequestType { get; set; }

        public DateTime QueuedDate { get; set; }

        public string ExtendedInfo { get; set; }
    }
}
