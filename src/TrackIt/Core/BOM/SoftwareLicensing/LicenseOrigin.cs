using System;

namespace TrackIt.Core.BOM.SoftwareLicensing
{
    /// <summary>
    /// How a licence came to be recorded (entered by hand, made from a purchase order...).
    /// </summary>
    [Serializable]
    public class LicenseOrigin
    {
        public string LocalizedName { get; set; }
    }
}
