using System.Linq;
using TrackIt.Core.BOM.HelpDesk;
using TrackIt.Core.DataAccess;

namespace TrackIt.Core.DAO.HelpDesk
{
    /// <summary>
    /// Reads the knowledge base solutions.
    /// </summary>
    public class SolutionDAO
    {
        private static readonly SolutionDAO Singleton = new SolutionDAO();

        public static SolutionDAO Instance()
        {
            return Singleton;
        }

        /// <summary>
        /// Gets every solution as the tree shows it, by summary.
        /// </summary>
        public SolutionInfoCollection GetAllInfos(DBSession session)
        {
            return new SolutionInfoCollection(session.Query<Solution>().OrderBy(s => s.Summary).Select(s => s.ToSolutionInfo()));
        }
    }
}
