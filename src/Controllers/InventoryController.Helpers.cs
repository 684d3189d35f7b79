/*
 * Helpers for the inventory controller that turn asset data into display-ready values. A property
 * value is formatted according to its definition's data type. Asset permissions and captured files
 * are read for an asset. The asset type tree is projected either as nested anonymous objects or as
 * a flat list tagged with depth. Both tree helpers build icon URLs from the current request's
 * application path and fall back to a default image path when a type has no image.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using TrackIt.Application.Web.Framework.Common;
using TrackIt.Application.Web.TrackItWeb.Models;
using TrackIt.Application.Web.TrackItWeb.Models.Common;
using TrackIt.Business.ChangeManagement;
using TrackIt.Business.HelpDesk;
using TrackIt.Business.Inventory;
using TrackIt.Business.Library;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.ChangeManagement;
using TrackIt.Core.BOM.HelpDesk;
using TrackIt.Core.BOM.Inventory;
using TrackIt.Core.BOM.Library;
using TrackIt.Core.BOM.SoftwareLicensing;
using TrackIt.Core.DataAccess;
using TrackIt.Core.FileStorage;
using TrackIt.Utility.Common;
using TrackIt.Utility.Common.Logging;
using TrackIt.Utility.Common.Reporting;
using TrackIt.Core.ClientSession;
using TrackIt.Core.SessionManagement;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ImageFormat = TrackIt.Core.BOM.Inventory.ImageFormat;
using File = TrackIt.Core.BOM.Inventory.File;

namespace TrackIt.Application.Web.TrackItWeb.Controllers
{
  public partial class InventoryController : TrackItWebController
  {
    #region Inventory Properties

    /// <summary>
    /// Returns the localized value with units of the specified property
    /// </summary>
    /// <param name="pv">The property</param>
    private string GetPropertyValueWithUnit(PropertyValue pv)
    {
      // Null pv or null pv.Value leaves this empty string as the result.
      string propertyValue = string.Empty;

      if ((pv != null) && (pv.Value != null))
      {
        switch (pv.AssetPropertyDefinition.PropertyDataType)
        {
          case AssetPropertyDataType.String:
            propertyValue = pv.Value;
            break;
          case AssetPropertyDataType.Size:
            // Size and Capacity share the same size formatter.
            propertyValue = NumericValueFormatter.SizeWithUnits(pv.Value);
            break;
          case AssetPropertyDataType.Capacity:
            propertyValue = NumericValueFormatter.SizeWithUnits(pv.Value);
            break;
          case AssetPropertyDataType.Speed:
            propertyValue = NumericValueFormatter.SpeedWithUnits(pv.Value);
            break;
          case AssetPropertyDataType.NetworkSpeed:
            propertyValue = NumericValueFormatter.NetworkSpeedWithUnits(pv.Value);
            break;
          case AssetPropertyDataType.PrinterSpeed:
            propertyValue = NumericValueFormatter.PrinterSpeedWithUnits(pv.Value);
            break;
          case AssetPropertyDataType.PrinterResolution:
            propertyValue = NumericValueFormatter.PrinterResolutionWithUnits(pv.Value);
            break;
          case AssetPropertyDataType.Seconds:
            try
            {
              // Convert.ToInt32 throws on non-numeric or out-of-range text, and the catch below
              // then keeps the raw value. For "90061" the TimeSpan is 1 day, 1 hour, 1 minute and
              // 1 second, so the result reads "1 <label> 1 <label> 1 <label> 1 <label>", with each
              // number followed by its own localized label.
              int Seconds = Convert.ToInt32(pv.Value);
              TimeSpan elapsed = new TimeSpan(0, 0, Seconds);
              propertyValue = elapsed.Days + " " + this.Localizer.GetLabelLocalized(791) + " " +
                              elapsed.Hours + " " + this.Localizer.GetLabelLocalized(792) + " " +
                              elapsed.Minutes + " " + this.Localizer.GetLabelLocalized(793) + " " +
                              elapsed.Seconds + " " + this.Localizer.GetLabelLocalized(794);
            }
            catch (Exception ex)
            {
              Log.Warn(ex);
              propertyValue = pv.Value;
            }

            break;
          case AssetPropertyDataType.Boolean:
            string yesLabel = this.Localizer.GetLabelLocalized(591);
            string noLabel = this.Localizer.GetLabelLocalized(592);
            BooleanFormatter booleanFormatter = new BooleanFormatter(yesLabel, noLabel);
            propertyValue = booleanFormatter.Format(string.Empty, pv.Value, null);
            break;
          case AssetPropertyDataType.Numeric:
            try
            {
              // Empty or null text becomes "0". Otherwise the text must parse as a whole number,
              // so "12" stays "12", while "3.5" or "abc" throws and the catch yields "0".
              propertyValue = (ValueUtility.IsEmptyOrNullString(pv.Value)) ? "0" : Convert.ToInt32(pv.Value).ToString();
            }
            catch (Exception)
            {
              propertyValue = "0";
            }
            break;
          default:
            propertyValue = pv.Value;
            break;
        }
      }

      return propertyValue;
    }

    private AssetPermission GetAssetPermission(DBSession dbSession, int id)
    {
      using (var inventory = InventoryFactory.GetInstance(this.ClientCredentials))
      {
        // An id of zero or less skips the lookup and returns null. A loaded permission is passed
        // to dbSession.Detach before it is returned, and the inventory instance is disposed on
        // return.
        AssetPermission assetPermission = id > 0 ? inventory.GetAssetPermission(dbSession, id) : null;
        if (assetPermission != null)
        {
          dbSession.Detach(assetPermission);
        }
        return assetPermission;
      }
    }

    private CapturedFileCollection GetFileCaptures(Asset asset)
    {
      // Takes the captures of the first audit, in Audits order, that has at least one captured
      // file; the captures of every other audit are ignored.
      var captures = (from audit in asset.Audits where audit.FileCaptures.Count > 0 select audit.FileCaptures).FirstOrDefault();
      // Returning an empty collection instead of null lets callers enumerate the result without a
      // check.
      return captures ?? new CapturedFileCollection();
    }
    #endregion

    private object FormatAssetTypeHierarchy(IEnumerable<AssetType> assetTypes)
    {
      // The projection is lazy and recursive: childs is another unevaluated query, so the subtree
      // and the Request-based icon URLs are only built when the result is enumerated. leaf and
      // hasChildren are always opposites. TrimEnd removes a trailing slash, so an application path
      // of "/" contributes an empty string.
      var result = assetTypes.Select(at =>
                  new
                  {
                    value = at.Id,
                    text = at.LocalizedName,
                    childs = FormatAssetTypeHierarchy(at.AssetTypes),
                    leaf = at.AssetTypes.Count == 0,
                    icon = at.Image != null
                      ? string.Format(AssetTypeImageUrlFormat, Request.ApplicationPath.TrimEnd('/'), at.Id)
                      : DefaultAssetTypeImagePath,
                    hasChildren = at.AssetTypes.Count > 0
                  }
        );

      return result;
    }

    /// <summary>
    /// Takes a hierarchy of asset types and flattens it out into an arraylist
    /// </summary>
    private void FlattenAssetTypeHierarchy(IEnumerable<AssetType> assetTypes, ArrayList flattenedHierarchy, int depth = 0)
    {
      // Walks depth first in pre-order, appending each type before its descendants. Root A with
      // child B and sibling C gives A at depth 0, B at depth 1, then C at depth 0. Entries are
      // appended to the caller's list, which is not cleared first.
      foreach (var at in assetTypes)
      {
        flattenedHierarchy.Add(new
        {
          id = at.Id,
          name = at.LocalizedName,
          icon = at.Image != null
            ? string.Format(AssetTypeImageUrlFormat, Request.ApplicationPath.TrimEnd('/'), at.Id)
            : DefaultAssetTypeImagePath,
          depth = depth
        });

        FlattenAssetTypeHierarchy(at.AssetTypes, flattenedHierarchy, depth + 1);
      }
    }
  }
}
