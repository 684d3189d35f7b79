using System;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// A work order status as the lists show it.
    /// </summary>
    [Serializable]
    public class WorkOrderStatusInfo : IBOMObject
    {
        public int Id { get; set; }

        public string LocalizedName { get; set; }

        public WorkOrderSystemStatus SystemStatus { get; set; }
    }
}
