using System;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// An entry of the priority list, with the service level that sets when its work is due.
    /// </summary>
    [Serializable]
    public class Priority : IBOMObject
    {
        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Gets or sets how many hours after it is entered work of this priority is due, or null.
        /// </summary>
        public int? DueInHours { get; set; }

        /// <summary>
        /// Gets or sets the name of the service level agreement the priority stands for.
        /// </summary>
        public string SlaName { get; set; }
    }
}
