using System;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// A rule for the course of work orders of a type (any type when none is named): the status a
    /// new work order enters with.
    /// </summary>
    [Serializable]
    public class WorkOrderLifecyclePolicy : IBOMObject
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string WorkOrderType { get; set; }

        public int EnteredStatusId { get; set; }
    }
}
