using System;

namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// The icon of an asset type.
    /// </summary>
    [Serializable]
    public class AssetTypeImage
    {
        public byte[] ImageData { get; set; }
    }
}
