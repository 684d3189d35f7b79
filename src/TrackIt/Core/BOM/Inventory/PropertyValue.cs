using System;

namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// The value an audit found for one hardware property of one component instance. A
    /// technician may set the value by hand ("sticky"); later audits then leave it alone.
    /// </summary>
    [Serializable]
    public class PropertyValue
    {
        public int Id { get; set; }

        public AssetPropertyDefinition AssetPropertyDefinition { get; set; }

        /// <summary>
        /// Gets or sets which instance of the component the value belongs to, from 0.
        /// </summary>
        public int ItemIndex { get; set; }

        public int SystemAssetTypeId { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// Gets or sets the value the audit found, kept while a sticky value is shown.
        /// </summary>
        public string AuditedValue { get; set; }

        public bool IsSticky { get; set; }

        /// <summary>
        /// Gets or sets the id of the value the sticky value was set under, if any.
        /// </summary>
        public int? StickyParentId { get; set; }

        public ChangeStatus ChangeStatus { get; set; }

        /// <summary>
        /// Sets a value by hand, keeping the audited one.
        /// </summary>
        public void StickyValue(string value, PropertyValue parent)
        {
            if (!IsSticky)
            {
                AuditedValue = Value;
            }
            Value = value;
            IsSticky = true;
            StickyParentId = parent == null ? (int?)null : parent.Id;
        }

        /// <summary>
        /// Drops a value set by hand and shows the audited one again.
        /// </summary>
        public void UnStickyValue()
        {
            if (IsSticky)
            {
                Value = AuditedValue;
            }
            IsSticky = false;
            StickyParentId = null;
        }
    }
}
