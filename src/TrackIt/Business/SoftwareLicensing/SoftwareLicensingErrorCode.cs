/*
 * Declares the software licensing errors as shared static instances; the private constructor keeps
 * every code of this type among these two.
 */
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Business.SoftwareLicensing
{
    /// <summary>
    /// Errors of the software licensing business service.
    /// </summary>
    public sealed class SoftwareLicensingErrorCode : ErrorCode
    {
        private SoftwareLicensingErrorCode(string code)
            : base(code)
        {
        }

        /// <summary>
        /// Placeholders are filled in order: {0} is the licence, {1} the title.
        /// </summary>
        [DefaultErrorMessage("Licence {0} is not a licence of the title {1}.")]
        public static readonly SoftwareLicensingErrorCode LicenseNotOfTitle = new SoftwareLicensingErrorCode("SoftwareLicensing.001");

        [DefaultErrorMessage("Licence {0} has no seat left for asset {1}.")]
        public static readonly SoftwareLicensingErrorCode NoLicenseAvailable = new SoftwareLicensingErrorCode("SoftwareLicensing.002");
    }
}
