using TrackIt.Core.BOM;

namespace TrackIt.Business.Inventory
{
    /// <summary>
    /// What became of each asset of a delete request.
    /// </summary>
    public class DeleteAssetsResult
    {
        public DeleteAssetsResult()
        {
            DeletedIds = new IdCollection();
            LockedIds = new IdCollection();
            NotFoundIds = new IdCollection();
        }

        public IdCollection DeletedIds { get; private set; }

        /// <summary>Gets the assets another technician has open.</summary>
        public IdCollection LockedIds { get; private set; }

        public IdCollection NotFoundIds { get; private set; }

        /// <summary>Gets the number of tracked items moved to unassigned equipment.</summary>
        public int TransferredItemCount { get; set; }
    }
}
