using System;
using System.Collections.Generic;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// A list of solutions as the knowledge base tree shows them.
    /// </summary>
    [Serializable]
    public class SolutionInfoCollection : BOMCollection<SolutionInfo>
    {
        public SolutionInfoCollection(IEnumerable<SolutionInfo> solutions)
            : base(solutions)
        {
        }
    }
}
