using System;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.SoftwareLicensing;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;

namespace TrackIt.Business.SoftwareLicensing
{
    /// <summary>
    /// The software licensing business service: software titles and what is reconciled to them.
    /// </summary>
    public class SoftwareLicensing : IDisposable
    {
        public SoftwareLicensing(SecurityCredentials credentials)
        {
            Credentials = credentials;
        }

        protected SecurityCredentials Credentials { get; private set; }

        /// <summary>
        /// Gets the title and, when asked, locks it for the technician; throws when it is not stored.
        /// </summary>
        public SoftwareTitle GetSoftwareTitle(DBSession session, int id, bool lockTitle)
        {
            var title = session.Get<SoftwareTitle>(id);
            if (title == null)
            {
                throw new ObjectNotFoundException("SoftwareTitle", id);
            }
            if (lockTitle)
            {
                session.Lock(title);
            }
            return title;
        }

        /// <summary>
        /// Reconciles the installed programs to the title; the change is written by SaveChanges.
        /// </summary>
        public void AddProgramsToSoftwareTitle(DBSession session, int titleId, IdCollection programIds)
        {
            var title = GetSoftwareTitle(session, titleId, false);
            foreach (var id in programIds)
            {
                if (session.Get<Core.BOM.Inventory.InstalledSoftware>(id) == null)
                {
                    throw new ObjectNotFoundException("InstalledSoftware", id);
                }
                if (!title.ProgramIds.Contains(id))
                {
                    title.ProgramIds.Add(id);
                }
            }
        }

        /// <summary>
        /// Reconciles the installed files to the title; the change is written by SaveChanges.
        /// </summary>
        public void AddFilesToSoftwareTitle(DBSession session, int titleId, IdCollection fileIds)
        {
            var title = GetSoftwareTitle(session, titleId, false);
            foreach (var id in fileIds)
            {
                if (session.Get<Core.BOM.Inventory.File>(id) == null)
                {
                    throw new ObjectNotFoundException("File", id);
                }
                if (!title.FileIds.Contains(id))
                {
                    title.FileIds.Add(id);
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
