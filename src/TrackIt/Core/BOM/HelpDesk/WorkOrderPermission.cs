using System;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// What the technician may do with one work order.
    /// </summary>
    [Serializable]
    public class WorkOrderPermission
    {
        public int Id { get; set; }

        public bool CanBeViewed { get; set; }

        public bool CanBeModified { get; set; }

        public bool CanBeDeleted { get; set; }
    }
}
