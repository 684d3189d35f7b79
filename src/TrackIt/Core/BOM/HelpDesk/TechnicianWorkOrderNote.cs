/*
 * Marks a note as a technician note; its kind follows from this subclass rather than from a stored
 * field.
 */
using System;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// A technician's note on the work.
    /// </summary>
    [Serializable]
    public class TechnicianWorkOrderNote : WorkOrderNote
    {
        public TechnicianWorkOrderNote()
        {
        }

        /// <summary>
        /// The base constructor copies the creator and time into the last-modified fields, so a new
        /// note starts unmodified.
        /// </summary>
        public TechnicianWorkOrderNote(string createdBy, DateTime createdDate)
            : base(createdBy, createdDate)
        {
        }

        public override WorkOrderNoteType WorkOrderNoteType
        {
            get { return WorkOrderNoteType.TechnicianNote; }
        }
    }
}
