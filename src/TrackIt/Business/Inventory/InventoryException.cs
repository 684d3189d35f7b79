using System;
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Business.Inventory
{
    /// <summary>
    /// An error of the inventory business layer.
    /// </summary>
    public class InventoryException : TrackItException
    {
        public InventoryException(ErrorCode errorCode, params object[] args)
            : base(errorCode, args)
        {
        }
    }
}
