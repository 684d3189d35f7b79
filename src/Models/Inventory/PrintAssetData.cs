using System;
using TrackIt.Application.Web.Base.Models.Report;
using TrackIt.Business.Inventory;
using TrackIt.Core.BOM.Inventory;
using TrackIt.Core.Credential;
using TrackIt.Core.Security;

namespace TrackIt.Application.Web.TrackItWeb.Models.Inventory
{
    /// <summary>
    /// Print view data for one asset: the form caption, audit and retired state, and the add,
    /// modify and delete rights of the current user.
    /// </summary>
    public class PrintAssetData : PrintRecordData
    {
         #region Constants

        private const string FormCaptionFormat = "{0} {1}";
        #endregion


        #region Variables

        private Asset Asset;

        #endregion


        #region Constructors

        /// <summary>
        /// The base is given asset.Id before the null check below runs, so a null asset fails there
        /// rather than at the assertion.
        /// </summary>
        public PrintAssetData(SecurityCredentials credentials, Asset asset, AssetPermission permissions)
            : base(asset.Id)
        {
            TrackIt.Utility.Common.ValueUtility.AssertNotNullObject("asset", asset);
            // Each print view instance gets a fresh Guid.
            Guid = Guid.NewGuid();
            Asset = asset;
            SetPermissions(credentials, permissions);
        }


        #endregion


        #region Public Properties

        /// <summary>
        /// Gets the GUID.
        /// </summary>
        /// <value>The GUID.</value>
        public Guid Guid { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the user has permission to add an asset.
        /// </summary>
        /// <value><c>true</c>, if user can add an asset; otherwise <c>false</c>.</value>
        public bool PermitAdd { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the user has permission to modify an asset.
        /// </summary>
        /// <value><c>true</c>, if user can modify an asset; otherwise <c>false</c>.</value>
        public bool PermitModify { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the user has permission to delete an asset.
        /// </summary>
        /// <value><c>true</c>, if user can delete an asset; otherwise <c>false</c>.</value>
        public bool PermitDelete { get; private set; }

        /// <summary>
        /// Gets an value indicating whether the asset is audited.
        /// IsAudited value would be true if there are multiple audits or a single audit
        /// whose license value is 1 for the underlying asset.
        /// </summary>
        public bool IsAudited
        {
            // Audited means more than one audit, or exactly one audit whose License is 1. With no
            // audits it is false, and a single audit with License 0 is also false.
            get
            {
                if (Asset.Audits.Count > 1)
                {
                    return true;
                }

                return Asset.Audits.Count == 1 && Asset.Audits[0].License == 1;
            }
        }

        /// <summary>
        /// Gets the underlying asset identifier.
        /// </summary>
        public string Identifier => Asset.Identifier;

        /// <summary>
        /// Gets a value indicating whether the underlying asset is in the Retired state.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if the the underlying asset state is set to <c>AssetStateType.Retired</c>; otherwise, <c>false</c>.
        /// </value>
        public bool IsRetired => Asset.State == AssetStateType.Retired;

        /// <summary>
        /// Gets a value indicating whether the underlying asset is a computer.
        /// </summary>
        public bool IsComputer => Asset.IsComputer;

        /// <summary>
        /// Gets the email of the underlying asset's user.
        /// </summary>
        public string UserEmail => Asset.User?.Email.Address ?? string.Empty;

        /// <summary>
        /// Gets the form caption.
        /// </summary>
        /// <value>The form caption.</value>
        public string FormCaption => string.Format(FormCaptionFormat, Asset.Type.LocalizedName, string.IsNullOrEmpty(Asset.Name) ? Asset.Identifier : Asset.Name);

        #endregion

        /// <summary>
        /// Delete and modify need both the asset's own permission and the security right; add needs
        /// only the right. With no permission object, all three are granted without a security
        /// check.
        /// </summary>
        private void SetPermissions(SecurityCredentials credentials, AssetPermission permissions)
        {
            if (permissions != null)
            {
                PermitDelete = permissions.CanBeDeleted && IsAuthorizedForExecution(credentials, InventorySecurableOperations.DeleteAsset);
                PermitModify = permissions.CanBeModified && IsAuthorizedForExecution(credentials, InventorySecurableOperations.EditAsset);
                PermitAdd = IsAuthorizedForExecution(credentials, InventorySecurableOperations.AddAsset);
            }
            else
            {
                PermitDelete = true;
                PermitModify = true;
                PermitAdd = true;
            }
        }

        /// <summary>
        /// Determines whether the user specified by the credentials is authorized to execute
        /// a given operation.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        /// <param name="securableOperation">The secureable operation.</param>
        /// <returns>
        /// 	<c>true</c> if the user specified by the credentials is authorized to execute
        /// the operation; otherwise, <c>false</c>.
        /// </returns>
        protected bool IsAuthorizedForExecution(SecurityCredentials credentials, SecurableOperation securableOperation)
        {
            // Each check opens and disposes its own security instance.
            using (var security = SecurityFactory.GetInstance())
            {
                return security.IsAuthorized(credentials, securableOperation, SecurableOperationPermission.Execute);
            }
        }
    }
}
