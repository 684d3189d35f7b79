using System;

namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// A piece of equipment the program keeps track of.
    /// </summary>
    [Serializable]
    public class Asset : IBOMObject
    {
        public int Id { get; set; }
    }
}
