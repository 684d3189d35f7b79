using System;
using System.Linq;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.BOM.Common;
using TrackIt.Core.DAO.Administration;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;

namespace TrackIt.Business.Administration
{
    /// <summary>
    /// The administration business service: technicians and the lists the program is set up
    /// with.
    /// </summary>
    public class Administration : IDisposable
    {
        public Administration(SecurityCredentials credentials)
        {
            Credentials = credentials;
        }

        protected SecurityCredentials Credentials { get; private set; }

        /// <summary>
        /// Gets the technician with the login, ignoring case, or null.
        /// </summary>
        public TechnicianInfo GetTechnicianInfoByLogin(DBSession session, string login)
        {
            var technician = FindTechnicianByLogin(session, login);
            return technician == null ? null : technician.ToTechnicianInfo();
        }

        public static Technician FindTechnicianByLogin(DBSession session, string login)
        {
            return session.Query<Technician>().FirstOrDefault(t => string.Equals(t.Login, login, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Gets the Windows account of the technician with the security id.
        /// </summary>
        public bool TryGetTechnicianDomainUserBySid(string sid, out string domainUser)
        {
            var technician = FindTechnicianBySid(sid);
            domainUser = technician == null ? null : technician.DomainUser;
            return technician != null;
        }

        /// <summary>
        /// Gets the login of the technician with the security id.
        /// </summary>
        public bool TryGetTechnicianLoginBySid(string sid, out string login)
        {
            var technician = FindTechnicianBySid(sid);
            login = technician == null ? null : technician.Login;
            return technician != null;
        }

        private Technician FindTechnicianBySid(string sid)
        {
            var session = DBSession.OpenNew(Credentials);
            try
            {
                using (session.Connect())
                {
                    return session.Query<Technician>().FirstOrDefault(t => !string.IsNullOrEmpty(sid) && string.Equals(t.Sid, sid, StringComparison.OrdinalIgnoreCase));
                }
            }
            finally
            {
                session.Close();
            }
        }

        /// <summary>
        /// Gets every announcement, expired ones too, newest first.
        /// </summary>
        public AnnouncementCollection GetAllAnnouncements(DBSession session)
        {
            return new AnnouncementCollection(session.Query<Announcement>().OrderByDescending(a => a.CreatedDate));
        }

        /// <summary>
        /// Counts the announcements not yet expired that were made after the date (UTC).
        /// </summary>
        public int GetNewAnnouncementCount(DBSession session, DateTime checkDateUtc)
        {
            var now = DateTime.UtcNow;
            return session.Query<Announcement>().Count(a => a.ExpirationDate.ToUniversalTime() > now && a.CreatedDate.ToUniversalTime() > checkDateUtc);
        }

        /// <summary>
        /// Gets the vendor with the name; an unknown name throws.
        /// </summary>
        public Vendor GetVendor(DBSession session, string name)
        {
            return VendorDAO.Instance().Get(session, name);
        }

        /// <summary>
        /// Deletes the grid view.
        /// </summary>
        public void DeleteGridView(DBSession session, GridView gridView)
        {
            session.Delete<GridView>(gridView.Id);
        }

        public void Dispose()
        {
        }
    }
}
