using System;

namespace TrackIt.Core.BOM.ChangeManagement
{
    /// <summary>
    /// A rule that puts work orders of a type under change control.
    /// </summary>
    [Serializable]
    public class ChangeManagementPolicy : IBOMObject
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string WorkOrderType { get; set; }
    }
}
