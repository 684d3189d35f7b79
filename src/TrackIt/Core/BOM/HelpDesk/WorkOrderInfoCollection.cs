using System;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// A list of work order references.
    /// </summary>
    [Serializable]
    public class WorkOrderInfoCollection : BOMCollection<WorkOrderInfo>
    {
    }
}
