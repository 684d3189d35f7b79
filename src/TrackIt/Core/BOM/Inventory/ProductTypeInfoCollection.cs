using System;
using System.Collections.Generic;
using System.Linq;

namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// A list of product types, found by name.
    /// </summary>
    [Serializable]
    public class ProductTypeInfoCollection : BOMCollection<ProductTypeInfo>
    {
        public ProductTypeInfoCollection(IEnumerable<ProductTypeInfo> types)
            : base(types)
        {
        }

        /// <summary>
        /// Gets the type with the name, ignoring case, or null.
        /// </summary>
        public ProductTypeInfo this[string name]
        {
            get { return this.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }
    }
}
