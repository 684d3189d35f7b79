/*
 * Holds the status list as WorkOrderStatusInfo entries. WorkOrderStatus.ToWorkOrderStatusInfo can
 * build these entries by copying Name into LocalizedName.
 */
using System;
using System.Collections.Generic;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// The work order status list.
    /// </summary>
    [Serializable]
    public class WorkOrderStatusInfoCollection : BOMCollection<WorkOrderStatusInfo>, IBOMCollection
    {
        public WorkOrderStatusInfoCollection()
        {
        }

        public WorkOrderStatusInfoCollection(IEnumerable<WorkOrderStatusInfo> items)
            : base(items)
        {
        }
    }
}
