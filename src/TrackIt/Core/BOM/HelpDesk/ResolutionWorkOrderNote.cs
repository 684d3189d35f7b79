/*
 * Marks a note as a resolution; its kind comes only from this subclass, not from any stored field.
 */
using System;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// How the issue was resolved.
    /// </summary>
    [Serializable]
    public class ResolutionWorkOrderNote : WorkOrderNote
    {
        public ResolutionWorkOrderNote()
        {
        }

        /// <summary>
        /// The base constructor also records the creator and time as the last modifier and
        /// modification time.
        /// </summary>
        public ResolutionWorkOrderNote(string createdBy, DateTime createdDate)
            : base(createdBy, createdDate)
        {
        }

        public override WorkOrderNoteType WorkOrderNoteType
        {
            get { return WorkOrderNoteType.Resolution; }
        }
    }
}
