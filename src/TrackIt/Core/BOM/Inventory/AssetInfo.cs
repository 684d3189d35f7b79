using System;

namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// The short form of an asset that other records show: its id, identifier and name.
    /// </summary>
    [Serializable]
    public class AssetInfo
    {
        public int Id { get; set; }

        public string Identifier { get; set; }

        public string Name { get; set; }
    }
}
