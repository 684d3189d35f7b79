using TrackIt.Core.BOM;

namespace TrackIt.Business.HelpDesk
{
    /// <summary>
    /// What became of the work orders moved under an incident: moved, skipped because another
    /// technician holds them, or skipped because this technician has them open.
    /// </summary>
    public class AssignToIncidentResult
    {
        public AssignToIncidentResult()
        {
            ModifiedWorkOrders = new IdCollection();
            LockedWorkOrders = new IdCollection();
            OpenWorkOrders = new IdCollection();
        }

        public IdCollection ModifiedWorkOrders { get; private set; }

        public IdCollection LockedWorkOrders { get; private set; }

        public IdCollection OpenWorkOrders { get; private set; }
    }
}
