using System;
using Newtonsoft.Json;
using TrackIt.Core.BOM.Notification;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// A note of a work order: who wrote it and when, its text, and for a message the addresses
    /// and the text the template built. Its id numbers it within the work order.
    /// </summary>
    [Serializable]
    public abstract class WorkOrderNote
    {
        protected WorkOrderNote()
        {
        }

        protected WorkOrderNote(string createdBy, DateTime createdDate)
        {
            CreatedBy = createdBy;
            CreatedDate = createdDate;
            LastModifiedBy = createdBy;
            LastModifiedDate = createdDate;
        }

        public int Id { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreatedDate { get; set; }

        public string LastModifiedBy { get; set; }

        public DateTime LastModifiedDate { get; set; }

        public string Text { get; set; }

        public bool IsPrivate { get; set; }

        public WorkOrderNoteCategory Category { get; set; }

        [JsonIgnore]
        public abstract WorkOrderNoteType WorkOrderNoteType { get; }

        public RecipientType RecipientType { get; set; }

        public bool IsTextMessage { get; set; }

        public MessageNoteState MessageNoteState { get; set; }

        public DateTime? MessageSentDate { get; set; }

        public string ToAddress { get; set; }

        public string CcAddress { get; set; }

        public string BccAddress { get; set; }

        public bool IncludeAttachments { get; set; }

        public string MessageSubject { get; set; }

        public string MessageTemplateText { get; set; }
    }
}
