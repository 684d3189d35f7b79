using System;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// The description of the issue, as the requestor or technician gave it.
    /// </summary>
    [Serializable]
    public class IssueDescriptionWorkOrderNote : WorkOrderNote
    {
        public IssueDescriptionWorkOrderNote()
        {
        }

        public IssueDescriptionWorkOrderNote(string createdBy, DateTime createdDate)
            : base(createdBy, createdDate)
        {
        }

        public override WorkOrderNoteType WorkOrderNoteType
        {
            get { return WorkOrderNoteType.IssueDescription; }
        }
    }
}
