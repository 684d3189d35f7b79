using System;

namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// A kind of product, known by its name.
    /// </summary>
    [Serializable]
    public class ProductTypeInfo : IBOMObject
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
