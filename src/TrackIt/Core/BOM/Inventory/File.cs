using System;

namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// A program file that audits found installed, with the facts read from its version data.
    /// </summary>
    [Serializable]
    public class File : IBOMObject
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public long Size { get; set; }

        public string Description { get; set; }

        public string Vendor { get; set; }

        public string Version { get; set; }

        public string ProductName { get; set; }

        public string ProductVersion { get; set; }

        public SoftwareCategorization SoftwareCategorization { get; set; }

        /// <summary>
        /// Gets or sets the ids of the assets the file is installed on.
        /// </summary>
        public IdCollection AssetIds { get; set; }
    }
}
