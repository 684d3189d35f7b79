using System;
using Newtonsoft.Json;
using TrackIt.Core.BOM.Administration;

namespace TrackIt.Core.BOM.ChangeManagement
{
    /// <summary>
    /// One reviewer's decision on a request for change.
    /// </summary>
    [Serializable]
    public class Decision
    {
        public Decision()
        {
            Notes = new DecisionNoteCollection();
        }

        public int Id { get; set; }

        public User DecisionReviewer { get; set; }

        public string DecisionReviewerFullName
        {
            get { return DecisionReviewer == null ? null : DecisionReviewer.FullName; }
        }

        public DecisionStatusType Status { get; set; }

        public bool IsDecided
        {
            get { return Status != DecisionStatusType.Pending; }
        }

        public string LocalizedStatus
        {
            get { return Status.ToString(); }
        }

        public DecisionNoteCollection Notes { get; set; }

        /// <summary>
        /// Gets or sets the request the decision belongs to; set when the request is loaded.
        /// </summary>
        [JsonIgnore]
        public RequestForChange RequestForChange { get; set; }
    }
}
