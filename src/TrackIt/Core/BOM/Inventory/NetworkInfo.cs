using System;

namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// The network an asset is on, by name.
    /// </summary>
    [Serializable]
    public class NetworkInfo
    {
        public NetworkInfo()
        {
        }

        public NetworkInfo(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
    }
}
