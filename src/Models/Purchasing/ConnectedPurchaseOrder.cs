using TrackIt.Application.Web.TrackItWeb.Models.Common;
using TrackIt.Core.BOM.Purchasing;
using TrackIt.Core.DataAccess;

namespace TrackIt.Application.Web.TrackItWeb.Models.Purchasing
{
    /// <summary>
    /// This object represents a purchase order loaded in the view.
    /// </summary>
    public class ConnectedPurchaseOrder : ConnectedObject<PurchaseOrder>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectedPurchaseOrder"/> class.
        /// </summary>
        /// <param name="dbSession">The active database session.</param>
        /// <param name="purchaseOrder">The connected purchase order.</param>
        public ConnectedPurchaseOrder(DBSession dbSession, PurchaseOrder purchaseOrder)
            : base(dbSession, purchaseOrder)
        { }
    }
}
