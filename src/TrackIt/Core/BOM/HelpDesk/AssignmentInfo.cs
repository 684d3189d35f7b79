using System;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// An assignment's number and summary, with its incident's number.
    /// </summary>
    [Serializable]
    public class AssignmentInfo : WorkOrderInfo
    {
        public int ParentIncidentId { get; set; }
    }
}
