using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// The values of one instance of a hardware component in an audit, by property description.
    /// </summary>
    public class PropertyCategoryItem : IEnumerable<PropertyValue>
    {
        private readonly List<PropertyValue> _values;

        public PropertyCategoryItem(IEnumerable<PropertyValue> values)
        {
            _values = values.ToList();
        }

        /// <summary>
        /// Gets the changes of all the instance's values together.
        /// </summary>
        public ChangeStatus ChangeStatus
        {
            get { return _values.Aggregate(ChangeStatus.None, (status, value) => status | value.ChangeStatus); }
        }

        public bool ContainsProperty(string description)
        {
            return _values.Any(v => v.AssetPropertyDefinition.Description == description);
        }

        /// <summary>
        /// Gets the value of the property; throws when the instance has none.
        /// </summary>
        public PropertyValue this[string description]
        {
            get
            {
                var value = _values.FirstOrDefault(v => v.AssetPropertyDefinition.Description == description);
                if (value == null)
                {
                    throw new KeyNotFoundException(description);
                }
                return value;
            }
        }

        public IEnumerator<PropertyValue> GetEnumerator()
        {
            return _values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
