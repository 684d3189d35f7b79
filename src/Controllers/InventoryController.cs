/*
 * Serves inventory requests from the web client: an HTML preview of an asset, an asset's
 * description as JSON, and a new asset built from a type. Each action connects a database session
 * and takes an inventory component from InventoryFactory, disposing both when done. Failures are
 * wrapped in JsonActionException with an action-specific error code; the preview renders the error
 * as HTML instead of throwing. NewAsset opens its own session and passes it, with the built asset,
 * to the typed Service under the DTO's Guid.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Web.Mvc;
using TrackIt.Application.Web.Framework.Common;
using TrackIt.Application.Web.Framework.Mvc;
using TrackIt.Application.Web.Framework.Mvc.Attribute;
using TrackIt.Application.Web.TrackItWeb.Models.Inventory;
using TrackIt.Business.Cache;
using TrackIt.Business.Inventory;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.Inventory;
using TrackIt.Core.DataAccess;

namespace TrackIt.Application.Web.TrackItWeb.Controllers
{
    public partial class InventoryController : TrackItWebController
    {
        #region Private Constants
        private const string BlankImagePath = "scripts/extjs/resources/themes/images/default/tree/s.gif";
        private const string AssetTypeImageUrlFormat = "{0}/Inventory/GetAssetTypeImage/{1}";
        private const string ImagePNGEncoder = "image/png";

        private const string Type_Computer = "computer";
        private const string Type_CPU = "cpu";
        private const string Type_Drive = "drive";
        private const string Type_GameController = "gamecontroller";
        private const string Type_HotFix = "hotfix";
        private const string Type_Imaging = "imaging";
        private const string Type_IPAddress = "ipaddress";
        private const string Type_Keyboard = "keyboard";
        private const string Type_MACAddress = "macaddress";
        private const string Type_Memory = "memory";
        private const string Type_Modem = "modem";
        private const string Type_Monitor = "monitor";
        private const string Type_Mouse = "mouse";
        private const string Type_Network = "network";
        private const string Type_NIC = "nic";
        private const string Type_Novell = "novell";
        private const string Type_OperatingSystem = "operatingsystem";
        private const string Type_Other = "other";
        private const string Type_PhysicalDrive = "physicaldrive";
        private const string Type_Port = "port";
        private const string Type_Printer = "printer";
        private const string Type_MemoryDevice = "memorydevice";
        private const string Type_SoundCard = "soundcard";
        private const string Type_USB = "usb";
        private const string Type_VideoCard = "videocard";
        private const string Type_Interface = "interface";
        #endregion // Private Constants

        #region Private Fields
        /// <summary>
        /// These three fields back lazily computed properties; null means not computed yet, and a
        /// value lives as long as this controller instance.
        /// </summary>
        private byte[] _defaultAssetTypeImageData;
        private string _defaultAssetTypeImagePath;
        private AssetTypeCollection _cachedAssetTypes;
        #endregion // Private Fields

        #region TrackItController
        protected override TrackItControllerService CreateService()
        {
            return new InventoryControllerService(this);
        }

        /// <summary>
        /// Hides the base Service with a typed view; the cast relies on the base service being the
        /// one CreateService returns.
        /// </summary>
        private new InventoryControllerService Service
        {
            get
            {
                return (InventoryControllerService)base.Service;
            }
        }
        #endregion // TrackItController

        #region Private Properties
        private byte[] DefaultAssetTypeImageData
        {
            get
            {
                if (_defaultAssetTypeImageData == null)
                {
                    // The one-pixel bitmap is disposed once ImageConverter has produced its bytes,
                    // so only the byte array is kept.
                    using (Bitmap bitmap = new Bitmap(1, 1))
                    {
                        ImageConverter imageConverter = new ImageConverter();
                        _defaultAssetTypeImageData = (byte[])imageConverter.ConvertTo(bitmap, typeof(byte[]));
                    }
                }
                return _defaultAssetTypeImageData;
            }
        }

        private string DefaultAssetTypeImagePath
        {
            get
            {
                if (_defaultAssetTypeImagePath == null)
                {
                    // Example: an application path of "/TrackIt/" is trimmed to "/TrackIt", giving
                    // "/TrackIt/<content folder>/scripts/extjs/..."; a root path "/" trims to "",
                    // so the result starts with "/<content folder>".
                    _defaultAssetTypeImagePath = String.Format("{0}/{1}/{2}",
                        Request.ApplicationPath.TrimEnd('/'),
                        UrlHelperExtensions.GetContentFolderName(),
                        BlankImagePath);
                }
                return _defaultAssetTypeImagePath;
            }
        }

        private AssetTypeCollection CachedAssetTypes
        {
            get
            {
                // The cache instance is disposed right after the read; if it yields null, the next
                // access queries the cache again.
                if (_cachedAssetTypes == null)
                    using (Cache cache = CacheFactory.GetInstance())
                        _cachedAssetTypes = (AssetTypeCollection)cache.GetEntities(CachedEntityType.AssetTypeEntityType);
                return _cachedAssetTypes;
            }
        }
        #endregion // Private Properties

        #region Service
        [Compress]
        [RequiresDBSession]
        public ContentResult GetAssetPreview(int id)
        {
            string html;

            try
            {
                using (DBSession dbSession = DatabaseSession.Connect())
                using (Business.Inventory.Inventory component = InventoryFactory.GetInstance(ClientCredentials))
                {
                    // Read inside the try, so a missing or malformed "isComputer" parameter
                    // produces the error HTML rather than an exception.
                    bool isComputer = GetRequestParam<bool>(Request, "isComputer");

                    html = component.GetAssetPreview(DatabaseSession, id, isComputer);
                }
            }
            catch (JsonActionException ex)
            {
                // A JsonActionException already carries its error code, so it is rendered as is;
                // any other exception is first wrapped with the GetAssetPreview code and the asset
                // id.
                html = BuildErrorHtmlReport(ex);
            }
            catch (Exception ex)
            {
                html = BuildErrorHtmlReport(new JsonActionException(ex, InventoryWebErrorCode.GetAssetPreview, id));
            }

            // Errors come back as ordinary HTML content, so the caller gets a normal response in
            // both cases.
            return Content(html);
        }

        [Compress]
        [RequiresDBSession]
        public JsonResult GetAssetPreviewNote(int id)
        {
            try
            {
                using (DBSession dbSession = DatabaseSession.Connect())
                using (Business.Inventory.Inventory component = InventoryFactory.GetInstance(ClientCredentials))
                {
                    Asset asset = component.GetAsset(DatabaseSession, id);
                    // Only the description is sent. A null asset would throw here and be wrapped
                    // by the catch below like any other failure.
                    return JsonSuccessResult(new { description = asset.Description });
                }
            }
            catch (Exception ex)
            {
                // The exception is rethrown, not turned into a JSON body here, with the
                // GetAssetPreviewNote code and the requested id attached.
                throw new JsonActionException(ex, InventoryWebErrorCode.GetAssetPreviewNote, id);
            }
        }

        [Compress]
        public JsonResult NewAsset()
        {
            try
            {
                // A fresh session is opened for the new asset instead of using the request's
                // DatabaseSession. Only the connection from Connect is disposed at the end of the
                // block; newSession itself is stored below with the asset.
                DBSession newSession = DBSession.OpenNew(ClientCredentials);
                using (DBSession dbSession = newSession.Connect())
                using (Business.Inventory.Inventory component = InventoryFactory.GetInstance(ClientCredentials))
                {
                    int type = GetRequestParam<int>(Request, "type");

                    // The type id from the request is resolved within the new session, and the
                    // asset is built from that type info in the same session.
                    AssetTypeInfo assetTypeInfo = component.GetAssetTypeInfo(newSession, type);
                    Asset newAsset = component.BuildAsset(newSession, assetTypeInfo, true);
                    AssetDTO assetDTO = new AssetDTO(ClientCredentials, newAsset, null);

                    // The DTO's Guid is the key under which the session and unsaved asset are
                    // handed to the service. It is also in the DTO returned to the client.
                    Service.StoreConnectedAsset(assetDTO.Guid, new ConnectedAsset(newSession, newAsset));

                    return JsonSuccessResult(assetDTO);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a bad "type" parameter, is rethrown with the NewAsset
                // error code. No id is attached, since the asset has none yet.
                throw new JsonActionException(ex, InventoryWebErrorCode.NewAsset);
            }
        }
        #endregion // Service
    }
}
