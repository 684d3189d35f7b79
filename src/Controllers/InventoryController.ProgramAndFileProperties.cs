/*
 * Two JSON actions build a property card for one installed program or one installed file. Each
 * opens a database session and an inventory instance, loads the record by id, then walks the
 * mobile configuration's field list for that record kind. For each field it asks
 * MobileAssetService for the property and adds it to a PrintRecordData keyed by the record's id.
 * Any exception is wrapped in a JsonActionException that carries an action-specific error code and
 * the id.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Mvc;

using TrackIt.Business.Inventory;
using TrackIt.Business.Library;
using TrackIt.Business.Administration;

using TrackIt.Core.BOM;
using TrackIt.Core.DAO;
using TrackIt.Core.Configuration;
using TrackIt.Core.DataAccess;
using TrackIt.Core.ClientSession;
using TrackIt.Core.BOM.Inventory;

using TrackIt.Application.Web.Base;
using TrackIt.Application.Web.Base.Controllers;
using TrackIt.Application.Web.Base.Models;
using TrackIt.Application.Web.Base.Models.Report;
using TrackIt.Application.Web.Framework.Common;
using TrackIt.Application.Web.Framework.Mvc.Attribute;

namespace TrackIt.Application.Web.TrackItWeb.Controllers
{
    /// <summary>
    /// Inventory Controller class
    /// </summary>
    public partial class InventoryController : TrackItWebController
    {
        #region View Files and Programs
        /// <summary>
        /// Update View Installed Programs
        /// </summary>
        /// <param name="id">Installed Program Id</param>
        /// <returns>The result for the action</returns>
        [RequiresDBSessionAttribute]
        [Compress]
        public JsonResult GetInstalledProgramProperties(Int32 id)
        {
            try
            {
                // The service gets this controller and turns one configured field key plus the
                // loaded record into a property.
                MobileAssetService service = new MobileAssetService(this);

                // Both usings dispose the inventory, then the session, when the card is returned
                // or an exception leaves the block.
                using (DBSession session = DatabaseSession.Connect())
                {
                    using (Inventory inventory = InventoryFactory.GetInstance(ClientCredentials))
                    {
                        InstalledSoftware program = inventory.GetInstalledSoftware(DatabaseSession, id);

                        PrintRecordData card = new PrintRecordData(program.Id);

                        ArrayList fields = GetMobileConfiguration(false).ViewProgramFields;

                        // Each entry is bound dynamically, so it must expose key and isAuto; if
                        // either is absent, binding fails at runtime and the catch below handles
                        // it.
                        foreach (dynamic field in fields)
                        {
                            PrintRecordProperty recordProperty = service.GetProgramPrintRecordProperty(field.key, program);

                            // A field not marked isAuto is kept even when empty, while an isAuto
                            // field is dropped if its value is null, empty or whitespace: isAuto
                            // true with "  " is skipped, isAuto false with "" is kept.
                            if (!field.isAuto || !String.IsNullOrWhiteSpace(recordProperty.Value))
                            {
                                card.Add(recordProperty);
                            }
                        }

                        // Properties appear in the card in configuration order.
                        return JsonSuccessResult(card);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception in the try block reaches the client with this action's error code
                // and the requested id.
                throw new JsonActionException(e, InventoryWebErrorCode.GetInstalledProgramProperties, id);
            }
        }

        /// <summary>
        /// Update View Installed Files
        /// </summary>
        /// <param name="id">Installed File Id</param>
        /// <returns>The result for the action</returns>
        [Compress]
        [RequiresDBSessionAttribute]
        public JsonResult GetInstalledFileProperties(Int32 id)
        {
            try
            {
                MobileAssetService service = new MobileAssetService(this);

                using (DBSession session = DatabaseSession.Connect())
                {
                    using (Inventory inventory = InventoryFactory.GetInstance(ClientCredentials))
                    {
                        // From here on, the steps mirror the program action, using the file
                        // lookup, the file field list and the file property builder.
                        File file = inventory.GetFile(DatabaseSession, id);

                        PrintRecordData card = new PrintRecordData(file.Id);

                        ArrayList fields = GetMobileConfiguration(false).ViewFileFields;

                        foreach (dynamic field in fields)
                        {
                            PrintRecordProperty recordProperty = service.GetFilePrintRecordProperty(field.key, file);

                            if (!field.isAuto || !String.IsNullOrWhiteSpace(recordProperty.Value))
                            {
                                card.Add(recordProperty);
                            }
                        }

                        return JsonSuccessResult(card);
                    }
                }
            }
            catch (Exception e)
            {
                // The file action reports its own error code so failures can be told apart from
                // program lookups.
                throw new JsonActionException(e, InventoryWebErrorCode.GetInstalledFileProperties, id);
            }
        }
        #endregion
    }
}
