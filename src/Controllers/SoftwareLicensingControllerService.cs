/*
 * Defines the error codes for assigning and revoking software licenses, and a controller service
 * that lists the licenses of one software title as SoftwareLicenseDTO objects.
 */
namespace TrackIt.Application.Web.TrackItWeb.Controllers
{
    using System;
    using System.Collections;
    using System.Linq;

    using TrackIt.Application.Web.Base.Controllers;
    using TrackIt.Application.Web.TrackItWeb.Models.SoftwareLicensing;
    using TrackIt.Framework.ErrorHandling;
    using TrackIt.Application.Web.Framework.Mvc;
    using TrackIt.Business.SoftwareLicensing;
    using TrackIt.Core.DataAccess;

    /// <summary>
    /// Represents the various error codes for the SoftwareLicensing controller.
    /// </summary>
    public sealed class SoftwareLicensingWebErrorCode : ErrorCode
    {
        /// <summary>
        /// The private constructor limits instances to the static fields below, each of which pairs
        /// a code string with a default message.
        /// </summary>
        private SoftwareLicensingWebErrorCode(string code) : base(code)
        {
        }

        [DefaultErrorMessage("Failed to assign Software License to a Title.")]
        public static readonly SoftwareLicensingWebErrorCode AssignLicense = new SoftwareLicensingWebErrorCode("Web.SoftwareLicensing.001");

        [DefaultErrorMessage("Failed to revoke Software License from a Title.")]
        public static readonly SoftwareLicensingWebErrorCode RevokeLicense = new SoftwareLicensingWebErrorCode("Web.SoftwareLicensing.002");
    }

    public class SoftwareLicensingControllerService : TrackItControllerService
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SoftwareLicensingControllerService" /> class.
        /// </summary>
        /// <param name="controller">The controller.</param>
        public SoftwareLicensingControllerService(TrackItController controller) : base(controller)
        {
        }

        /// <summary>
        /// Gets the Licenses.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns></returns>
        public IList GetLicenses(params object[] args)
        {
            IList items;
            using (var softwareLicensing = SoftwareLicensingFactory.GetInstance(this.ClientCredentials))
            {
                using (this.DatabaseSession.Connect())
                {
                    // args[0] holds the title id; Convert.ToInt32 accepts a number or a numeric
                    // string, and a null converts to 0.
                    int softwareTitleId = Convert.ToInt32(args[0]);
                    var softwareTitle = softwareLicensing.GetSoftwareTitle(this.DatabaseSession, softwareTitleId, false);
                    // ToList runs inside the Connect block, so the license list is fully built
                    // before the connection is released.
                    items = (from license in softwareTitle.Licenses
                            select new SoftwareLicenseDTO(license)).ToList();
                }
            }
            return items;
        }
    }
}
