using TrackIt.Core.BOM.HelpDesk;

namespace TrackIt.Business.HelpDesk
{
    /// <summary>
    /// How copying a work order ended, with the work order whose lock stopped it.
    /// </summary>
    public class CopyWorkOrderResult
    {
        public CopyWorkOrderResult(CopyWorkOrderResultType type)
        {
            CopyWorkOrderResultType = type;
        }

        public CopyWorkOrderResultType CopyWorkOrderResultType { get; set; }

        /// <summary>
        /// Gets or sets the work order to copy, when another technician holds its lock.
        /// </summary>
        public WorkOrder UnlockableSourceWorkOrder { get; set; }

        /// <summary>
        /// Gets or sets the incident of the assignment to copy, when another technician holds its
        /// lock.
        /// </summary>
        public Incident UnlockableParentIncident { get; set; }
    }
}
