using System;
using System.Collections.Generic;

namespace TrackIt.Core.BOM.Common
{
    /// <summary>
    /// A list of grid views.
    /// </summary>
    [Serializable]
    public class GridViewCollection : BOMCollection<GridView>
    {
        public GridViewCollection(IEnumerable<GridView> views)
            : base(views)
        {
        }
    }
}
