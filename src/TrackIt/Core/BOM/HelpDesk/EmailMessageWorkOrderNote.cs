using System;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// A message sent about the work order, kept with the text it was sent with.
    /// </summary>
    [Serializable]
    public class EmailMessageWorkOrderNote : WorkOrderNote
    {
        public EmailMessageWorkOrderNote()
        {
        }

        public EmailMessageWorkOrderNote(string createdBy, DateTime createdDate)
            : base(createdBy, createdDate)
        {
        }

        public override WorkOrderNoteType WorkOrderNoteType
        {
            get { return WorkOrderNoteType.EmailMessageNote; }
        }
    }
}
