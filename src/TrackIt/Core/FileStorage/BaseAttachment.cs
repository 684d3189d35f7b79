using TrackIt.Application.Web;

namespace TrackIt.Core.FileStorage
{
    /// <summary>
    /// A kind of attachment and the repository its files are kept in.
    /// </summary>
    public class BaseAttachment
    {
        public BaseAttachment(BaseAttachmentType type, string repository)
        {
            Type = type;
            Repository = repository;
        }

        public BaseAttachmentType Type { get; private set; }

        public string Repository { get; private set; }
    }
}
