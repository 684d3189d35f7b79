using System.Linq;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.DataAccess;

namespace TrackIt.Core.DAO.Administration
{
    /// <summary>
    /// Reads the location list.
    /// </summary>
    public class LocationDAO
    {
        private static readonly LocationDAO Singleton = new LocationDAO();

        public static LocationDAO Instance()
        {
            return Singleton;
        }

        /// <summary>
        /// Gets every location, by name.
        /// </summary>
        public LocationInfoCollection GetAllInfos(DBSession session)
        {
            return new LocationInfoCollection(session.Query<Location>().OrderBy(l => l.Name).Select(l => l.ToLocationInfo()));
        }
    }
}
