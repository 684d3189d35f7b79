using System;

namespace TrackIt.Core.BOM.SoftwareLicensing
{
    /// <summary>
    /// The maker of a software title.
    /// </summary>
    [Serializable]
    public class SoftwarePublisher
    {
        public string Name { get; set; }
    }
}
