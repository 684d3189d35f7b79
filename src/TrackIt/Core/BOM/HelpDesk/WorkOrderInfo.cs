using System;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// A work order's number and summary, as lists and messages name it.
    /// </summary>
    [Serializable]
    public class WorkOrderInfo
    {
        public int Id { get; set; }

        public string Summary { get; set; }
    }
}
