using System;

namespace TrackIt.Core.BOM.FileAttachment
{
    /// <summary>
    /// A document attached to a record, stored in the record's folder of its repository.
    /// </summary>
    [Serializable]
    public class RecordAttachment
    {
        public string Name { get; set; }

        public long Size { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        public string LastModifiedBy { get; set; }

        public DateTime LastModifiedDate { get; set; }
    }
}
