using System;
using System.Collections.Generic;
using System.Linq;
using TrackIt.Core.DataAccess;

namespace TrackIt.Core.BOM.SoftwareLicensing
{
    /// <summary>
    /// The assets a software title is installed on.
    /// </summary>
    [Serializable]
    public class AssetRepresentationCollection : List<AssetRepresentation>
    {
        /// <summary>
        /// Gets the asset's representation.
        /// </summary>
        /// <exception cref="ObjectNotFoundException">The title is not installed on the asset.</exception>
        public AssetRepresentation FindAssetRepresentation(int assetId)
        {
            var representation = this.FirstOrDefault(r => r.AssetId == assetId);
            if (representation == null)
            {
                throw new ObjectNotFoundException("AssetRepresentation", assetId);
            }
            return representation;
        }
    }
}
