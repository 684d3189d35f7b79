using System.Linq;
using TrackIt.Core.BOM.HelpDesk;
using TrackIt.Core.DataAccess;

namespace TrackIt.Core.DAO.HelpDesk
{
    /// <summary>
    /// Reads the knowledge base topics as a tree.
    /// </summary>
    public class KnowledgeBaseTypeDAO
    {
        private static readonly KnowledgeBaseTypeDAO Singleton = new KnowledgeBaseTypeDAO();

        public static KnowledgeBaseTypeDAO Instance()
        {
            return Singleton;
        }

        /// <summary>
        /// Gets every topic of the session, each listing its children by name.
        /// </summary>
        public KnowledgeBaseTypeCollection GetAll(DBSession session)
        {
            var topics = session.Query<KnowledgeBaseType>();
            foreach (var topic in topics)
            {
                topic.KnowledgeBaseTypes.Clear();
            }
            foreach (var topic in topics.OrderBy(t => t.Name))
            {
                if (topic.Parent != null)
                {
                    topic.Parent.KnowledgeBaseTypes.AddLoaded(topic);
                }
            }
            return new KnowledgeBaseTypeCollection(topics);
        }
    }
}
