/*
 * Reads every department from a database session and returns them as department infos sorted by
 * name, through one shared instance.
 */
using System.Linq;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.DataAccess;

namespace TrackIt.Core.DAO.Administration
{
    /// <summary>
    /// Reads the department list.
    /// </summary>
    public class DepartmentDAO
    {
        private static readonly DepartmentDAO Singleton = new DepartmentDAO();

        public static DepartmentDAO Instance()
        {
            return Singleton;
        }

        /// <summary>
        /// Gets every department, by name.
        /// </summary>
        public DepartmentInfoCollection GetAllInfos(DBSession session)
        {
            // Sorts before converting each department to its info, so the returned collection
            // keeps name order.
            return new DepartmentInfoCollection(session.Query<Department>().OrderBy(d => d.Name).Select(d => d.ToDepartmentInfo()));
        }
    }
}
