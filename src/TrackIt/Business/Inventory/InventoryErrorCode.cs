using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Business.Inventory
{
    /// <summary>
    /// Error codes of the inventory business layer.
    /// </summary>
    public sealed class InventoryErrorCode : ErrorCode
    {
        /// <summary>
        /// {0} - asset identifier
        /// </summary>
        [DefaultErrorMessage("Asset {0} cannot be copied.")]
        public static readonly InventoryErrorCode AssetCannotBeCopied = new InventoryErrorCode("Inventory.001");

        private InventoryErrorCode(string code)
            : base(code)
        {
        }
    }
}
