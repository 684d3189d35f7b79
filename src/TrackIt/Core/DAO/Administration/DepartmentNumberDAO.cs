using System.Linq;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.DataAccess;

namespace TrackIt.Core.DAO.Administration
{
    /// <summary>
    /// Reads the department number list.
    /// </summary>
    public class DepartmentNumberDAO
    {
        private static readonly DepartmentNumberDAO Singleton = new DepartmentNumberDAO();

        public static DepartmentNumberDAO Instance()
        {
            return Singleton;
        }

        /// <summary>
        /// Gets every department number, by number, each with the department it belongs to.
        /// </summary>
        public DepartmentNumberInfoCollection GetAllInfos(DBSession session)
        {
            return new DepartmentNumberInfoCollection(session.Query<DepartmentNumber>().OrderBy(d => d.Number).Select(d => d.ToDepartmentNumberInfo()));
        }
    }
}
