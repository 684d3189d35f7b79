using System;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// A stored pattern that new work orders are filled from.
    /// </summary>
    [Serializable]
    public abstract class WorkOrderTemplate : WorkOrder
    {
    }
}
