using System;

namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// A list of hardware property definitions.
    /// </summary>
    [Serializable]
    public class AssetPropertyDefinitionCollection : BOMCollection<AssetPropertyDefinition>
    {
    }
}
