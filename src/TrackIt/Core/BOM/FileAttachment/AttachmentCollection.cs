using System;
using System.Linq;

namespace TrackIt.Core.BOM.FileAttachment
{
    /// <summary>
    /// The documents attached to a record.
    /// </summary>
    [Serializable]
    public class AttachmentCollection : BOMCollection<RecordAttachment>
    {
        /// <summary>
        /// Gets the attachment with the name, ignoring case, or null.
        /// </summary>
        public RecordAttachment Find(string name)
        {
            return this.FirstOrDefault(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
