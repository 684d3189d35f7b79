/*
 * Returns one asset's displayable properties as JSON for mobile views. It loads the asset and its
 * permission through the inventory business layer and wraps both in a print-data object. It then
 * adds one property per configured view field, skipping blank automatic fields.
 */
using System;
using System.Web.Mvc;
using System.Collections;
using TrackIt.Core.DataAccess;
using TrackIt.Core.BOM.Inventory;
using TrackIt.Business.Purchasing;
using TrackIt.Business.Inventory;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Application.Web.Framework.Mvc;
using TrackIt.Application.Web.Framework.Common;
using TrackIt.Application.Web.Framework.Mvc.Attribute;
using TrackIt.Application.Web.TrackItWeb.Models.Inventory;
using TrackIt.Application.Web.Base.Models.Report;

namespace TrackIt.Application.Web.TrackItWeb.Controllers {
    public partial class InventoryController : TrackItWebController {
		
		#region Methods

		[Compress]
        [RequiresDBSession]
		public JsonResult GetAssetProperties(int id) {
			try {
				MobileAssetService mobileAssetService = new MobileAssetService(this);

				using (DBSession databaseSession = DatabaseSession.Connect()) {
					using (TrackIt.Business.Inventory.Inventory businessManager = InventoryFactory.GetInstance(ClientCredentials)) {
						Asset asset = businessManager.GetAsset(DatabaseSession, id, false);
						AssetPermission assetPermission = businessManager.GetAssetPermission(DatabaseSession, asset.Id);
						PrintAssetData printAssetData = new PrintAssetData(ClientCredentials, asset, assetPermission);

						ArrayList viewAssetFields = GetMobileConfiguration(false).ViewAssetFields;

						foreach (dynamic field in viewAssetFields) {
							PrintRecordProperty recordProperty = mobileAssetService.GetAssetPrintRecordProperty(field.key, asset);

							// Hardware is always kept, and software is kept only for computers,
							// even when their value is blank.
							bool canShow = field.key == "hardware" || (field.key == "software" && asset.IsComputer);

							// A field is added when it is not automatic, has a non-blank value, or
							// passes canShow. For example, an automatic field with a blank value
							// is dropped unless its key is "hardware", or it is "software" on a
							// computer.
							if (!field.isAuto || !String.IsNullOrWhiteSpace(recordProperty.Value) || canShow) {
								printAssetData.Add(recordProperty);
							}
						}

						return JsonSuccessResult(printAssetData);
					}
				}
			} catch (Exception exception) {
				// Any failure is rethrown with the error code and asset id, so the caller gets a
				// JSON error response.
				throw new JsonActionException(exception, InventoryWebErrorCode.GetAssetProperties, id);
			}
		}
        #endregion Methods
    }
}
