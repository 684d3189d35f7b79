using System;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// The permissions of several work orders.
    /// </summary>
    [Serializable]
    public class WorkOrderPermissionCollection : BOMCollection<WorkOrderPermission>
    {
    }
}
