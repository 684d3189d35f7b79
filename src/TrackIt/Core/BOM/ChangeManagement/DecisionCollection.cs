using System;

namespace TrackIt.Core.BOM.ChangeManagement
{
    /// <summary>
    /// The decisions of a request for change.
    /// </summary>
    [Serializable]
    public class DecisionCollection : BOMCollection<Decision>
    {
    }
}
