using System;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// A work order of its own, which may be split into assignments.
    /// </summary>
    [Serializable]
    public class Incident : WorkOrder
    {
        public override WorkOrderClassification WorkOrderClassification
        {
            get { return WorkOrderClassification.Incident; }
        }
    }
}
