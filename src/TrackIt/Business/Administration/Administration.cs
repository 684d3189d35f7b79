using System;
using System.Collections.Generic;
using System.Linq;
using TrackIt.Application.Web;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.BOM.Common;
using TrackIt.Core.BOM.FileAttachment;
using TrackIt.Core.BOM.HelpDesk;
using TrackIt.Core.DAO.Administration;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;
using TrackIt.Core.FileStorage;

namespace TrackIt.Business.Administration
{
    /// <summary>
    /// The administration business service: technicians and the lists the program is set up
    /// with.
    /// </summary>
    public class Administration : IDisposable
    {
        /// <summary>
        /// The grid key of the hardware tree views of a system asset type, before the type's name.
        /// </summary>
        public const string HardwareTreeGridKeyPrefix = "HardwareTree.";

        public Administration(SecurityCredentials credentials)
        {
            Credentials = credentials;
        }

        protected SecurityCredentials Credentials { get; private set; }

        /// <summary>
        /// Gets the administration settings.
        /// </summary>
        public static AdministrationConfigurationManager ConfigurationManager
        {
            get { return new AdministrationConfigurationManager(); }
        }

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

        /// <summary>
        /// Gets the user with the id, locked for the technician when asked; an unknown id throws
        /// ObjectNotFoundException.
        /// </summary>
        public User GetUser(DBSession session, int? id, bool lockUser = false)
        {
            var user = UserDAO.Instance().Get(session, id ?? 0);
            if (lockUser)
            {
                session.Lock(user);
            }
            return user;
        }

        /// <summary>
        /// Gets the short form of the user with the id; an unknown id throws
        /// ObjectNotFoundException.
        /// </summary>
        public UserInfo GetUserInfo(DBSession session, int? id)
        {
            return GetUser(session, id).ToUserInfo();
        }

        /// <summary>
        /// Gets the user with the full name; an unknown name throws ObjectNotFoundException.
        /// </summary>
        public User GetUserByFullName(DBSession session, string fullName)
        {
            return UserDAO.Instance().GetByFullName(session, fullName);
        }

        /// <summary>
        /// Gets the technician with the name, ignoring case; an unknown name throws
        /// ObjectNotFoundException.
        /// </summary>
        public Technician GetTechnicianByName(DBSession session, string name)
        {
            var technician = session.Query<Technician>().FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
            if (technician == null)
            {
                throw new ObjectNotFoundException("Technician", 0);
            }
            return technician;
        }

        /// <summary>
        /// Reads a file kept for a record in a file repository, such as a user's picture or an
        /// asset's graphic.
        /// </summary>
        public byte[] GetFileAttachment(string repositoryName, int id, string fileName)
        {
            using (var storage = FileStorageFactory.GetInstance())
            {
                var key = FileStoragePath.GetFileStoragePath(id, fileName);
                if (!storage.Exists(repositoryName, key))
                {
                    // A repository that keeps one file a record (asset graphics) keys it by the id.
                    key = id.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
                return storage.Get(repositoryName, key).RawBytes;
            }
        }

        /// <summary>
        /// Tells whether work may be given to the technician: no technician always may, a name
        /// that no technician has may not.
        /// </summary>
        public bool CheckAccessToTechnician(TechnicianInfo technicianInfo)
        {
            if (technicianInfo == null)
            {
                return true;
            }
            var session = DBSession.OpenNew(Credentials);
            try
            {
                using (session.Connect())
                {
                    return session.Query<Technician>().Any(t => string.Equals(t.Name, technicianInfo.Name, StringComparison.OrdinalIgnoreCase));
                }
            }
            finally
            {
                session.Close();
            }
        }

        /// <summary>
        /// Gets the hardware tree views of the system asset type that the technician may use:
        /// the shared ones and the technician's own.
        /// </summary>
        public GridViewCollection FindHardwareTreeViews(DBSession session, string assetType, int technicianId)
        {
            var gridKey = HardwareTreeGridKeyPrefix + assetType;
            return new GridViewCollection(session.Query<GridView>().Where(v =>
                string.Equals(v.GridKey, gridKey, StringComparison.OrdinalIgnoreCase)
                && (v.TechnicianId == 0 || v.TechnicianId == technicianId)));
        }

        /// <summary>
        /// Gets the hardware tree view with the id among those the technician may use, or null.
        /// </summary>
        public GridView FindHardwareTreeView(DBSession session, string assetType, int technicianId, int viewId)
        {
            return FindHardwareTreeViews(session, assetType, technicianId).FirstOrDefault(v => v.Id == viewId);
        }

        /// <summary>
        /// Gets the shared default hardware tree view of the system asset type; a type without
        /// one gets an unsaved view that shows everything.
        /// </summary>
        public GridView GetDefaultHardwareTreeView(DBSession session, string assetType)
        {
            var gridKey = HardwareTreeGridKeyPrefix + assetType;
            return session.Query<GridView>().FirstOrDefault(v =>
                       string.Equals(v.GridKey, gridKey, StringComparison.OrdinalIgnoreCase)
                       && v.TechnicianId == 0 && v.LinkedViewId == -1)
                   ?? new GridView { Name = "Default", GridKey = gridKey, Type = "Default", Layout = "<XtraTreeListView />" };
        }

        /// <summary>
        /// Gets the stored attachments of a record, one row each: name, size, created by, created
        /// on, last changed by, last changed on. The kind is a BaseAttachmentType value; a record
        /// that does not exist has none.
        /// </summary>
        public List<object[]> FindAttachments(DBSession session, int attachmentType, int id)
        {
            AttachmentCollection attachments;
            switch ((BaseAttachmentType)attachmentType)
            {
                case BaseAttachmentType.WorkOrderAttachment:
                    var workOrder = session.Get<WorkOrder>(id);
                    attachments = workOrder == null ? null : workOrder.Attachments;
                    break;
                case BaseAttachmentType.SolutionAttachment:
                    var solution = session.Get<Solution>(id);
                    attachments = solution == null ? null : solution.Attachments;
                    break;
                default:
                    throw new NotSupportedException(string.Format("Attachments of kind {0} are not listed.", attachmentType));
            }
            return (attachments ?? new AttachmentCollection())
                .Select(a => new object[] { a.Name, a.Size, a.CreatedBy, a.CreationDate, a.LastModifiedBy, a.LastModifiedDate })
                .ToList();
        }

        public void Dispose()
        {
        }
    }
}
