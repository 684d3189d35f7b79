using TrackIt.Core.BOM.Administration;
using TrackIt.Core.DataAccess;

namespace TrackIt.Core.DAO.Administration
{
    /// <summary>
    /// Reads technicians.
    /// </summary>
    public class TechnicianDAO
    {
        private static readonly TechnicianDAO Singleton = new TechnicianDAO();

        public static TechnicianDAO Instance()
        {
            return Singleton;
        }

        /// <summary>
        /// Gets the stored technician the info names.
        /// </summary>
        /// <exception cref="ObjectNotFoundException">No technician has the info's id.</exception>
        public Technician Convert(DBSession session, TechnicianInfo technicianInfo)
        {
            using (session.Connect())
            {
                var technician = session.Get<Technician>(technicianInfo.Id);
                if (technician == null)
                {
                    throw new ObjectNotFoundException("Technician", technicianInfo.Id);
                }
                return technician;
            }
        }
    }
}
