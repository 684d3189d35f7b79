using System;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// A request for work: what is asked, by whom, and its progress.
    /// </summary>
    [Serializable]
    public class WorkOrder : IBOMObject
    {
        public int Id { get; set; }
    }
}
