using System;
using TrackIt.Core.BOM.FileAttachment;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// A solution of the knowledge base: a known answer, filed under a topic, public or private.
    /// </summary>
    [Serializable]
    public class Solution : LockableBOMObject
    {
        public Solution()
        {
            Attachments = new AttachmentCollection();
        }

        public string Summary { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Gets or sets whether only technicians may see the solution.
        /// </summary>
        public bool IsPrivate { get; set; }

        public DateTime LastUpdatedDate { get; set; }

        /// <summary>
        /// Gets or sets the topic the solution is filed under, or null at the root.
        /// </summary>
        public KnowledgeBaseType KnowledgeBaseType { get; set; }

        public AttachmentCollection Attachments { get; set; }

        public SolutionInfo ToSolutionInfo()
        {
            return new SolutionInfo(Id, Summary, IsPrivate, KnowledgeBaseType);
        }
    }
}
