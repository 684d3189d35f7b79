using System;

namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// How a hardware value changed since the audit before.
    /// </summary>
    [Flags]
    public enum ChangeStatus
    {
        None = 0,
        NonModified = 1,
        Added = 2,
        Updated = 4,
        Deleted = 8,
    }
}
