using System;

namespace TrackIt.Core.BOM.SoftwareLicensing
{
    /// <summary>
    /// The kind of a licence (per seat, site, subscription...).
    /// </summary>
    [Serializable]
    public class LicenseType
    {
        public string Name { get; set; }
    }
}
