/*
 * Holds tracked items as a typed list.
 */
using System;
using System.Collections.Generic;

namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// A list of tracked items.
    /// </summary>
    [Serializable]
    public class ItemCollection : BOMCollection<Item>
    {
        public ItemCollection()
        {
        }

        /// <summary>
        /// Asset builds its viewable and deleted item lists here from its filtered Items.
        /// </summary>
        public ItemCollection(IEnumerable<Item> items)
            : base(items)
        {
        }
    }
}
