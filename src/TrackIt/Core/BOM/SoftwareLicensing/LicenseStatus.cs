using System;

namespace TrackIt.Core.BOM.SoftwareLicensing
{
    /// <summary>
    /// The state of a licence (active, on order...).
    /// </summary>
    [Serializable]
    public class LicenseStatus
    {
        public string Description { get; set; }
    }
}
