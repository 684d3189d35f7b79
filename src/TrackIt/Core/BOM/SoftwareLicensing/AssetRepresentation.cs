using System;

namespace TrackIt.Core.BOM.SoftwareLicensing
{
    /// <summary>
    /// An asset a software title is installed on, with the title's licence it was given.
    /// </summary>
    [Serializable]
    public class AssetRepresentation
    {
        public int AssetId { get; set; }

        public string AssetName { get; set; }

        /// <summary>
        /// Gets or sets the id of the title's licence the asset has; 0 for none.
        /// </summary>
        public int LicenseId { get; set; }
    }
}
