using System;
using System.Collections.Generic;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// What became of each work order asked to be deleted, by id.
    /// </summary>
    [Serializable]
    public class DeleteWorkOrdersOutcome : Dictionary<int, DeleteWorkOrderFailureReason>
    {
    }
}
