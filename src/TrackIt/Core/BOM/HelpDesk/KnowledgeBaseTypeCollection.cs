using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// A list of topics: all topics, or the children of one topic, whose parent it keeps in step.
    /// </summary>
    [Serializable]
    public class KnowledgeBaseTypeCollection : Collection<KnowledgeBaseType>, IBOMCollection
    {
        private readonly KnowledgeBaseType _owner;

        public KnowledgeBaseTypeCollection()
        {
        }

        public KnowledgeBaseTypeCollection(IEnumerable<KnowledgeBaseType> topics)
        {
            foreach (var topic in topics)
            {
                Items.Add(topic);
            }
        }

        /// <summary>
        /// Initializes the children list of the topic.
        /// </summary>
        internal KnowledgeBaseTypeCollection(KnowledgeBaseType owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Lists a loaded child without changing its parent.
        /// </summary>
        public void AddLoaded(KnowledgeBaseType topic)
        {
            Items.Add(topic);
        }

        protected override void InsertItem(int index, KnowledgeBaseType item)
        {
            base.InsertItem(index, item);
            if (_owner != null)
            {
                item.Parent = _owner;
            }
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            if (_owner != null && item.Parent == _owner)
            {
                item.Parent = null;
            }
        }
    }
}
