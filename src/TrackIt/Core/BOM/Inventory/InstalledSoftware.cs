using System;

namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// An installed program that audits found, as the system lists it.
    /// </summary>
    [Serializable]
    public class InstalledSoftware : IBOMObject
    {
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the program's name.
        /// </summary>
        public string SoftwareTitle { get; set; }

        public string Publisher { get; set; }

        public string Version { get; set; }

        public SoftwareCategorization SoftwareCategorization { get; set; }

        /// <summary>
        /// Gets or sets the ids of the assets the program is installed on.
        /// </summary>
        public IdCollection AssetIds { get; set; }
    }
}
