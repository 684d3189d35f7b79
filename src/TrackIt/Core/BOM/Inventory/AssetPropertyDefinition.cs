using System;

namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// A property of a hardware component, such as a CPU's speed.
    /// </summary>
    [Serializable]
    public class AssetPropertyDefinition : IBOMObject
    {
        public int Id { get; set; }

        public string Description { get; set; }

        public string LocalizedDescription { get; set; }

        public AssetPropertyDataType PropertyDataType { get; set; }

        /// <summary>
        /// Gets or sets whether the property names one instance of its component, as a drive's
        /// letter does.
        /// </summary>
        public bool IsPropertyComponentDefinitionKey { get; set; }

        public AssetComponentDefinition ComponentDefinition { get; set; }
    }
}
