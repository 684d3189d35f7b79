using System.Collections.Generic;
using System.Linq;

namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// The hardware an audit found, by component name: each component's instances with their
    /// property values.
    /// </summary>
    public class PropertySnapShot
    {
        private readonly Dictionary<string, PropertyCategory> _categories;

        public PropertySnapShot(IEnumerable<PropertyValue> values)
        {
            _categories = values
                .GroupBy(v => v.AssetPropertyDefinition.ComponentDefinition.Name)
                .ToDictionary(
                    component => component.Key,
                    component => new PropertyCategory(component
                        .GroupBy(v => v.ItemIndex)
                        .OrderBy(instance => instance.Key)
                        .Select(instance => new PropertyCategoryItem(instance))));
        }

        public bool ContainsCategory(string componentName)
        {
            return _categories.ContainsKey(componentName);
        }

        /// <summary>
        /// Gets the component's instances; throws when the audit found none.
        /// </summary>
        public PropertyCategory this[string componentName]
        {
            get { return _categories[componentName]; }
        }
    }
}
