using System;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// What a preview shows of a note.
    /// </summary>
    [Serializable]
    public class WorkOrderNoteInfo
    {
        public string Text { get; set; }

        public WorkOrderNoteType WorkOrderNoteType { get; set; }

        public DateTime CreatedDate { get; set; }

        public string CreatedBy { get; set; }
    }
}
