using System;

namespace TrackIt.Core.BOM.ChangeManagement
{
    /// <summary>
    /// A reviewer's note on a decision.
    /// </summary>
    [Serializable]
    public class DecisionNote
    {
        public string LocalizedCategory { get; set; }

        public DateTime CreatedDate { get; set; }

        public string CreatedBy { get; set; }

        public string Text { get; set; }
    }
}
