using System;

namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// The hardware values of an audit.
    /// </summary>
    [Serializable]
    public class PropertyValueCollection : BOMCollection<PropertyValue>
    {
    }
}
