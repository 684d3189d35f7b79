using System;

namespace TrackIt.Application.Web.Base.Models
{
    /// <summary>
    /// An attached file as the client lists it: kind, name, size and who made and changed it
    /// when.
    /// </summary>
    public class AttachmentDTO
    {
        public AttachmentDTO()
        {
        }

        public AttachmentDTO(BaseAttachmentType type, string name, long size, string createdBy, DateTime creationDate, string lastModifiedBy, DateTime lastModifiedDate)
        {
            Type = type;
            Name = name;
            Size = size;
            CreatedBy = createdBy;
            CreationDate = creationDate;
            LastModifiedBy = lastModifiedBy;
            LastModifiedDate = lastModifiedDate;
        }

        public BaseAttachmentType Type { get; set; }

        public string Name { get; set; }

        public long Size { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        public string LastModifiedBy { get; set; }

        public DateTime LastModifiedDate { get; set; }
    }
}
