using System;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// An entry of the work order status list.
    /// </summary>
    [Serializable]
    public class WorkOrderStatus : IBOMObject
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public WorkOrderSystemStatus SystemStatus { get; set; }

        public WorkOrderStatusInfo ToWorkOrderStatusInfo()
        {
            return new WorkOrderStatusInfo { Id = Id, LocalizedName = Name, SystemStatus = SystemStatus };
        }
    }
}
