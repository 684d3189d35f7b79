using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Business.Inventory
{
    /// <summary>
    /// Thrown when an asset cannot take the operation asked of it.
    /// </summary>
    public class InvalidAssetException : InventoryException
    {
        public InvalidAssetException(ErrorCode errorCode, params object[] args)
            : base(errorCode, args)
        {
        }
    }
}
