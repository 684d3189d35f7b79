namespace TrackIt.Application.Web.TrackItWeb.Controllers
{
    using System;
    using System.Web.Mvc;

    using TrackIt.Business.SoftwareLicensing;
    using TrackIt.Core.BOM.SoftwareLicensing;
    using TrackIt.Application.Web.Framework.Mvc;
    using TrackIt.Application.Web.Framework.Common;

    using ODNS = TrackIt.Application.Web.Framework.Mvc;

    /// <summary>
    /// This class represents the relay between the browser and the <see cref="ODNS.TrackItControllerService"/>.
    /// </summary>
    public class SoftwareLicensingController : TrackItWebController
    {
        #region Methods (Protected)

        /// <summary>
        /// Create a new TrackItControllerService
        /// </summary>
        /// <returns>An initialized TrackItControllerService.</returns>
        protected override ODNS.TrackItControllerService CreateService()
        {
            return new SoftwareLicensingControllerService(this);
        }

        #endregion

        #region Methods (Actions)

        /// <summary>
        /// Assigns a given Asset a given License
        /// </summary>
        /// <param name="assetId">The Asset ID of the Asset's Representation.</param>
        /// <param name="titleId">The ID of the SoftwareTitle which will be assigned.</param>
        /// <param name="licenseId">The ID of the SoftwareLicense which will be assigned.</param>
        /// <returns>Json result indicating success (or failure, including the error message).</returns>
        [ODNS.Attribute.RequiresDBSession]
        public JsonResult AssignLicense
        (
            Int32 assetId,
            Int32 titleId,
            Int32 licenseId
        )
        {
            try
            {
                // Both the licensing instance and the database connection are disposed on every
                // return path, including the early refusal.
                using (SoftwareLicensing softwareLicensing = SoftwareLicensingFactory.GetInstance(base.ClientCredentials))
                {
                    using (var session = base.DatabaseSession.Connect())
                    {
                        var softwareTitle = softwareLicensing.GetSoftwareTitle(base.DatabaseSession, titleId, true);

                        // GetSoftwareTitle was asked to lock the title (third argument true);
                        // WasLocked false means another user holds it, so the caller gets a
                        // message naming LockedBy instead of a change.
                        if (!softwareTitle.WasLocked)
                        {
                            String errorMessage = String.Format
                            (
                                base.Localizer.GetLabelLocalized(4758),
                                softwareTitle.LockedBy
                            );

                            // The refusal is sent as a success result carrying errorMessage, so
                            // the browser must check that field rather than rely on a failed
                            // request.
                            return JsonSuccessResult(new { errorMessage = errorMessage});
                        }

                        // The collection holds exactly one representation, the one for assetId
                        // found among the title's associated assets.
                        AssetRepresentationCollection representations = new AssetRepresentationCollection();
                        representations.Add(softwareTitle.AssociatedAssets.FindAssetRepresentation(assetId));
                        var license = softwareLicensing.GetSoftwareLicense(base.DatabaseSession, licenseId);
                        softwareLicensing.AssignLicense(base.DatabaseSession, softwareTitle, representations, license);
                        // The title is unlocked before SaveChanges, so the assignment and the
                        // release of the lock are saved together in one call.
                        softwareLicensing.UnlockSoftwareTitle(base.DatabaseSession, softwareTitle);

                        // Nothing from this request is saved until this call; an exception thrown
                        // earlier leaves the session unsaved.
                        base.DatabaseSession.SaveChanges();

                        return JsonSuccessResult();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure inside, including one from the lookups or SaveChanges, is rethrown
                // tagged with the AssignLicense code so the JSON error can name the action.
                throw new JsonActionException(ex, SoftwareLicensingWebErrorCode.AssignLicense);
            }
        }

        /// <summary>
        /// Revokes a given Asset of a given License.
        /// </summary>
        /// <param name="assetId">The Asset ID of the Asset's Representation</param>
        /// <param name="titleId">The ID of the SoftwareTitle whose license will be revoked.</param>
        /// <returns>Json result indicating success (or failure, including the error message).</returns>
        [ODNS.Attribute.RequiresDBSession]
        public JsonResult RevokeLicense
        (
            Int32 assetId,
            Int32 titleId
        )
        {
            try
            {
                using (SoftwareLicensing softwareLicensing = SoftwareLicensingFactory.GetInstance(base.ClientCredentials))
                {
                    using (var session = base.DatabaseSession.Connect())
                    {
                        var softwareTitle = softwareLicensing.GetSoftwareTitle(base.DatabaseSession, titleId, true);

                        // Same lock check as in AssignLicense, but with label 4756 for the revoke
                        // message.
                        if (!softwareTitle.WasLocked)
                        {
                            String errorMessage = String.Format
                            (
                                base.Localizer.GetLabelLocalized(4756),
                                softwareTitle.LockedBy
                            );

                            return JsonSuccessResult(new { errorMessage = errorMessage });
                        }

                        AssetRepresentationCollection representations = new AssetRepresentationCollection();
                        representations.Add(softwareTitle.AssociatedAssets.FindAssetRepresentation(assetId));
                        // Revoking needs no license id; the license is taken to be the one the
                        // title holds for the given representation.
                        softwareLicensing.RevokeLicense(base.DatabaseSession, softwareTitle, representations);
                        softwareLicensing.UnlockSoftwareTitle(base.DatabaseSession, softwareTitle);

                        // The revocation and the unlock are saved together by this single call.
                        base.DatabaseSession.SaveChanges();

                        return JsonSuccessResult();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new JsonActionException(ex, SoftwareLicensingWebErrorCode.RevokeLicense);
            }
        }

        #endregion
    }
}
