using TrackIt.Core.BOM.Common;
using TrackIt.Core.DataAccess;

namespace TrackIt.Core.DAO.Common
{
    /// <summary>
    /// Stores grid views.
    /// </summary>
    public class GridViewDAO
    {
        private static readonly GridViewDAO Singleton = new GridViewDAO();

        public static GridViewDAO Instance()
        {
            return Singleton;
        }

        /// <summary>
        /// Stores the view, as a new view when it has no id.
        /// </summary>
        public void Persist(DBSession session, GridView gridView)
        {
            session.Save(gridView);
        }
    }
}
