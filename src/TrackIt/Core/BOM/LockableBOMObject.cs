using System;
using Newtonsoft.Json;

namespace TrackIt.Core.BOM
{
    /// <summary>
    /// A stored object that a technician locks while editing it. The lock state is that of the
    /// last <see cref="DataAccess.DBSession.Lock{T}"/> call on this instance and is not stored
    /// with the object.
    /// </summary>
    [Serializable]
    public abstract class LockableBOMObject : IBOMObject
    {
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets whether the current technician holds the lock.
        /// </summary>
        [JsonIgnore]
        public bool WasLocked { get; set; }

        /// <summary>
        /// Gets or sets whether the current technician held the lock already before the last
        /// lock call.
        /// </summary>
        [JsonIgnore]
        public bool WasAlreadyLockedBySelf { get; set; }

        /// <summary>
        /// Gets or sets the name of the technician who holds the lock.
        /// </summary>
        [JsonIgnore]
        public string LockedBy { get; set; }
    }
}
