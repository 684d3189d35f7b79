/*
 * Holds hardware component definitions as a typed list. Each definition owns one of these for its
 * child components, so the lists nest into the component tree.
 */
using System;
using System.Collections.Generic;

namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// A list of hardware component definitions.
    /// </summary>
    [Serializable]
    public class AssetComponentDefinitionCollection : BOMCollection<AssetComponentDefinition>
    {
        public AssetComponentDefinitionCollection()
        {
        }

        public AssetComponentDefinitionCollection(IEnumerable<AssetComponentDefinition> components)
            : base(components)
        {
        }
    }
}
