using System;
using System.Collections.Generic;
using System.Linq;

namespace TrackIt.Core.BOM.Purchasing
{
    /// <summary>
    /// The line items of a purchase order.
    /// </summary>
    [Serializable]
    public class LineItemCollection : List<LineItem>
    {
        /// <summary>
        /// Adds an empty line item with the next id of the order.
        /// </summary>
        public LineItem AddNew()
        {
            var lineItem = new LineItem { Id = this.Count == 0 ? 1 : this.Max(i => i.Id) + 1 };
            Add(lineItem);
            return lineItem;
        }
    }
}
