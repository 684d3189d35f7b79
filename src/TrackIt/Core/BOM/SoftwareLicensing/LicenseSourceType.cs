using System;

namespace TrackIt.Core.BOM.SoftwareLicensing
{
    /// <summary>
    /// Where a licence was obtained (retail, volume agreement...).
    /// </summary>
    [Serializable]
    public class LicenseSourceType
    {
        public string Name { get; set; }
    }
}
