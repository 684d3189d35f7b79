using System;
using TrackIt.Core.BOM;

namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// A technician's lock on a stored object, kept until the technician unlocks it.
    /// </summary>
    [Serializable]
    public class EntityLock : IBOMObject
    {
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the table of the locked object.
        /// </summary>
        public string EntityName { get; set; }

        public int EntityId { get; set; }

        public int TechnicianId { get; set; }

        public string TechnicianName { get; set; }
    }
}
