using System;

namespace TrackIt.Core.BOM.ChangeManagement
{
    /// <summary>
    /// The notes of a decision.
    /// </summary>
    [Serializable]
    public class DecisionNoteCollection : BOMCollection<DecisionNote>
    {
    }
}
