using System;
using System.Linq;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.SoftwareLicensing;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;
using TrackIt.Core.Security;
using TrackIt.Framework.ErrorHandling;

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
        /// The lock is taken in a transaction that UnlockSoftwareTitle commits, so a request that
        /// fails before stores nothing, the lock included.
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
                session.BeginTransaction();
                session.Lock(title);
            }
            LoadLicensesAndAssets(session, title);
            return title;
        }

        /// <summary>
        /// Gets the licence; throws when it is not stored.
        /// </summary>
        public SoftwareLicense GetSoftwareLicense(DBSession session, int id)
        {
            var license = session.Get<SoftwareLicense>(id);
            if (license == null)
            {
                throw new ObjectNotFoundException("SoftwareLicense", id);
            }
            return license;
        }

        /// <summary>
        /// Gives the assets the licence, one seat each; an asset that had another licence of the
        /// title gives that seat back. The licence must be the title's and have a seat for each
        /// asset that does not hold it yet. Stored at the session's SaveChanges.
        /// </summary>
        public void AssignLicense(DBSession session, SoftwareTitle title, AssetRepresentationCollection representations, SoftwareLicense license)
        {
            Authorize();
            if (license.Title == null || license.Title.Id != title.Id)
            {
                throw new TrackItException(SoftwareLicensingErrorCode.LicenseNotOfTitle, license.Id, title.Name);
            }
            foreach (var representation in representations)
            {
                if (license.AssignedAssetIds.Contains(representation.AssetId))
                {
                    continue;
                }
                if (license.AvailableCount < 1)
                {
                    throw new TrackItException(SoftwareLicensingErrorCode.NoLicenseAvailable, license.Id, representation.AssetId);
                }
                RemoveAssignment(title, representation.AssetId);
                license.AssignedAssetIds.Add(representation.AssetId);
                license.LastModifiedDate = DateTime.Now;
                representation.LicenseId = license.Id;
            }
            UpdateCounts(title);
        }

        /// <summary>
        /// Takes back the title's licence from the assets; an asset without one is left as it is.
        /// Stored at the session's SaveChanges.
        /// </summary>
        public void RevokeLicense(DBSession session, SoftwareTitle title, AssetRepresentationCollection representations)
        {
            Authorize();
            foreach (var representation in representations)
            {
                RemoveAssignment(title, representation.AssetId);
                representation.LicenseId = 0;
            }
            UpdateCounts(title);
        }

        /// <summary>
        /// Releases the technician's lock on the title and commits the transaction the lock was
        /// taken in, with the session's changes.
        /// </summary>
        public bool UnlockSoftwareTitle(DBSession session, SoftwareTitle title)
        {
            bool unlocked = session.Unlock(title);
            session.CommitTransaction();
            return unlocked;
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

        /// <summary>
        /// Fills the title's licences and the assets its programs and files are installed on.
        /// </summary>
        private static void LoadLicensesAndAssets(DBSession session, SoftwareTitle title)
        {
            title.Licenses = new SoftwareLicenseCollection(session.Query<SoftwareLicense>().Where(l => l.Title != null && l.Title.Id == title.Id));
            var assetIds = session.Query<Core.BOM.Inventory.InstalledSoftware>().Where(p => title.ProgramIds.Contains(p.Id)).SelectMany(p => p.AssetIds ?? new IdCollection())
                .Concat(session.Query<Core.BOM.Inventory.File>().Where(f => title.FileIds.Contains(f.Id)).SelectMany(f => f.AssetIds ?? new IdCollection()))
                .Distinct().OrderBy(id => id);
            title.AssociatedAssets = new AssetRepresentationCollection();
            foreach (var assetId in assetIds)
            {
                var asset = session.Get<Core.BOM.Inventory.Asset>(assetId);
                if (asset == null)
                {
                    continue;
                }
                var license = title.Licenses.FirstOrDefault(l => l.AssignedAssetIds.Contains(assetId));
                title.AssociatedAssets.Add(new AssetRepresentation { AssetId = assetId, AssetName = asset.Name, LicenseId = license == null ? 0 : license.Id });
            }
        }

        private static void RemoveAssignment(SoftwareTitle title, int assetId)
        {
            foreach (var license in title.Licenses.Where(l => l.AssignedAssetIds.Contains(assetId)))
            {
                license.AssignedAssetIds.Remove(assetId);
                license.LastModifiedDate = DateTime.Now;
            }
        }

        private static void UpdateCounts(SoftwareTitle title)
        {
            title.LicenseOwned = title.Licenses.Sum(l => l.LicenseCount);
            title.LicenseUsed = title.Licenses.Sum(l => l.AssociatedAssetsCount);
            title.AssetsWithoutLicenseCount = title.AssociatedAssets.Count(a => !title.Licenses.Any(l => l.AssignedAssetIds.Contains(a.AssetId)));
        }

        private void Authorize()
        {
            using (var security = SecurityFactory.GetInstance())
            {
                if (!security.IsAuthorized(Credentials, SoftwareLicensingSecurableOperations.ModifyTitle, SecurableOperationPermission.Execute))
                {
                    throw new AuthorizationException();
                }
            }
        }
    }
}
