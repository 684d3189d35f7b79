using System;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// A rule that proposes a technician for work orders of a type.
    /// </summary>
    [Serializable]
    public class SkillRoutingPolicy : IBOMObject
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string WorkOrderType { get; set; }

        public string TechnicianName { get; set; }

        /// <summary>
        /// Gets or sets whether the proposed technician is given the work without asking.
        /// </summary>
        public bool AutoApply { get; set; }
    }
}
