using System;
using Newtonsoft.Json;

namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// A hardware component that audits of a system asset type report, such as CPU or Drive.
    /// Components form a tree under the system type.
    /// </summary>
    [Serializable]
    public class AssetComponentDefinition : IBOMObject
    {
        public AssetComponentDefinition()
        {
            AssetPropertyDefinitions = new AssetPropertyDefinitionCollection();
            ComponentDefinitions = new AssetComponentDefinitionCollection();
        }

        public int Id { get; set; }

        public string Name { get; set; }

        public string LocalizedName { get; set; }

        /// <summary>
        /// Gets or sets the id of the asset type the component belongs to.
        /// </summary>
        public int SystemAssetTypeId { get; set; }

        /// <summary>
        /// Gets or sets the component this one is part of, or null at the root.
        /// </summary>
        public AssetComponentDefinition Parent { get; set; }

        /// <summary>
        /// Gets the properties of the component; filled when the components are loaded.
        /// </summary>
        [JsonIgnore]
        public AssetPropertyDefinitionCollection AssetPropertyDefinitions { get; set; }

        /// <summary>
        /// Gets the child components; filled when the components are loaded.
        /// </summary>
        [JsonIgnore]
        public AssetComponentDefinitionCollection ComponentDefinitions { get; set; }
    }
}
