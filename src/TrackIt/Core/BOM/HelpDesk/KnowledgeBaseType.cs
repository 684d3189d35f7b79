using System;
using Newtonsoft.Json;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// A topic of the knowledge base: solutions are filed under topics, and topics under other
    /// topics. The parent is stored; the children are found again from the parents when the
    /// topics are loaded.
    /// </summary>
    [Serializable]
    public class KnowledgeBaseType : LockableBOMObject
    {
        public KnowledgeBaseType()
        {
            KnowledgeBaseTypes = new KnowledgeBaseTypeCollection(this);
        }

        public string Name { get; set; }

        /// <summary>
        /// Gets or sets when the topic was last changed, as a Windows file time (UTC).
        /// </summary>
        public long LastUpdated { get; set; }

        /// <summary>
        /// Gets or sets the depth of the topic in the tree, 1 for a topic at the root.
        /// </summary>
        public int? NestingLevel { get; set; }

        /// <summary>
        /// Gets the topic this one is filed under, or null at the root. Adding the topic to
        /// another topic's children sets it; removing it clears it.
        /// </summary>
        public KnowledgeBaseType Parent { get; internal set; }

        /// <summary>
        /// Gets the topics filed directly under this one.
        /// </summary>
        [JsonIgnore]
        public KnowledgeBaseTypeCollection KnowledgeBaseTypes { get; private set; }
    }
}
