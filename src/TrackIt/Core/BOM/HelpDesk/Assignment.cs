using System;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// A part of an incident's work, given to a technician of its own.
    /// </summary>
    [Serializable]
    public class Assignment : WorkOrder
    {
        public int ParentIncidentId { get; set; }

        public override WorkOrderClassification WorkOrderClassification
        {
            get { return WorkOrderClassification.Assignment; }
        }
    }
}
