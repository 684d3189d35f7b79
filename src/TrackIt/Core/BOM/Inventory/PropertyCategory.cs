using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// The instances of one hardware component in an audit, each with its values.
    /// </summary>
    public class PropertyCategory : IEnumerable<PropertyCategoryItem>
    {
        private readonly List<PropertyCategoryItem> _items;

        public PropertyCategory(IEnumerable<PropertyCategoryItem> items)
        {
            _items = items.ToList();
        }

        public ChangeStatus ChangeStatus
        {
            get { return _items.Aggregate(ChangeStatus.None, (status, item) => status | item.ChangeStatus); }
        }

        public int ItemCount
        {
            get { return _items.Count; }
        }

        public PropertyCategoryItem this[int index]
        {
            get { return _items[index]; }
        }

        /// <summary>
        /// Gets the value of the property in the first instance that has it; throws when none has.
        /// </summary>
        public PropertyValue this[string description]
        {
            get
            {
                var item = _items.FirstOrDefault(i => i.ContainsProperty(description));
                if (item == null)
                {
                    throw new KeyNotFoundException(description);
                }
                return item[description];
            }
        }

        public IEnumerator<PropertyCategoryItem> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
