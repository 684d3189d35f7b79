/*
 * Serves a vendor lookup as JSON. GetVendor connects a database session, asks the administration
 * business object for the vendor with the given name, wraps it in a VendorDTO and returns it
 * through JsonSuccessResult. Any exception is rethrown as a JsonActionException carrying
 * AdministrationWebErrorCode.GetVendor and the name, whose default message has a {0} placeholder
 * for it.
 */
using System;
using System.Web.Mvc;
using TrackIt.Application.Web.Framework.Mvc.Attribute;
using TrackIt.Application.Web.TrackItWeb.Models;
using TrackIt.Application.Web.Framework.Common;
using TrackIt.Business.Administration;
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Application.Web.TrackItWeb.Controllers
{
    public class AdministrationController : TrackItWebController
    {
        [RequiresDBSession]
        public JsonResult GetVendor(string name)
        {
            try
            {
                // The connected session is stored back into the DatabaseSession property, so the
                // business call below uses it, and the using block disposes it when the method
                // leaves.
                using (DatabaseSession = DatabaseSession.Connect())
                {
                    using (Business.Administration.Administration administrationBusiness = AdministrationFactory.GetInstance(ClientCredentials))
                    {
                        TrackIt.Core.BOM.Administration.Vendor vendor = administrationBusiness.GetVendor(DatabaseSession, name);
                        VendorDTO vendorDTO = new VendorDTO(vendor);

                        return JsonSuccessResult(vendorDTO);
                    }
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, AdministrationWebErrorCode.GetVendor, name);
            }
        }
    }

    public sealed class AdministrationWebErrorCode : ErrorCode
    {
        [DefaultErrorMessage("Error getting Vendor {0}.")]
        public static readonly AdministrationWebErrorCode GetVendor = new AdministrationWebErrorCode("Web.Administration.001");

        private AdministrationWebErrorCode(string code) : base(code) { }
    }
}
