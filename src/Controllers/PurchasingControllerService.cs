namespace TrackIt.Application.Web.TrackItWeb.Controllers
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using TrackIt.Application.Web.Base.Controllers;
    using TrackIt.Application.Web.TrackItWeb.Models.Purchasing;
    using TrackIt.Application.Web.TrackItWeb.Models.SoftwareLicensing;
    using TrackIt.Framework.ErrorHandling;
    using TrackIt.Application.Web.Framework.Mvc;
    using TrackIt.Business.Purchasing;
    using TrackIt.Core.BOM.Purchasing;
    using TrackIt.Core.BOM.SoftwareLicensing;
    using TrackIt.Core.DataAccess;

    /// <summary>
    /// Keeps open purchase orders in the user's session, keyed by Guid, and lists their line items
    /// and software licenses.
    /// </summary>
    public class PurchasingControllerService : TrackItControllerService
    {
        private readonly SessionHelper _sessionHelper;

        /// <summary>
        /// Gets the connected PurchaseOrders.
        /// </summary>
        /// <value>The connected PurchaseOrders.</value>
        private Dictionary<Guid, ConnectedPurchaseOrder> ConnectedPurchaseOrders
        {
            get { return this._sessionHelper.ConnectedPurchaseOrders; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PurchasingControllerService" /> class.
        /// </summary>
        /// <param name="controller">The controller.</param>
        public PurchasingControllerService(TrackItController controller) : base(controller)
        {
            this._sessionHelper = new SessionHelper(controller);
        }

        /// <summary>
        /// Gets the connected PurchaseOrder.
        /// </summary>
        /// <param name="purchaseOrderGuid">The PurchaseOrder unique identifier.</param>
        /// <returns></returns>
        public ConnectedPurchaseOrder GetConnectedPurchaseOrder(Guid purchaseOrderGuid)
        {
            // Throws KeyNotFoundException when the Guid is unknown; the same applies to the other
            // lookups in this class.
            return ConnectedPurchaseOrders[purchaseOrderGuid];
        }

        /// <summary>
        /// Gets the PurchaseOrder.
        /// </summary>
        /// <param name="purchaseOrderGuid">The PurchaseOrder unique identifier.</param>
        /// <returns></returns>
        public PurchaseOrder GetPurchaseOrder(Guid purchaseOrderGuid)
        {
            return ConnectedPurchaseOrders[purchaseOrderGuid].Object;
        }

        /// <summary>
        /// Stores the connected PurchaseOrder.
        /// </summary>
        /// <param name="purchaseOrderGuid">The PurchaseOrder unique identifier.</param>
        /// <param name="connectedPurchaseOrder">The connected PurchaseOrder.</param>
        public void StoreConnectedPurchaseOrder(Guid purchaseOrderGuid, ConnectedPurchaseOrder connectedPurchaseOrder)
        {
            // Replaces any earlier entry under the same Guid without closing that entry's database
            // session.
            ConnectedPurchaseOrders[purchaseOrderGuid] = connectedPurchaseOrder;
        }

        /// <summary>
        /// Removes the connected PurchaseOrder.
        /// </summary>
        /// <param name="purchaseOrderGuid">The PurchaseOrder unique identifier.</param>
        public void RemoveConnectedPurchaseOrder(Guid purchaseOrderGuid)
        {
            // Closes the purchase order's own database session before the entry is dropped from
            // the session.
            DBSession databaseSession = ConnectedPurchaseOrders[purchaseOrderGuid].DBSession;
            if (databaseSession.IsOpen)
            {
                databaseSession.Close();
            }
            ConnectedPurchaseOrders.Remove(purchaseOrderGuid);
        }

        /// <summary>
        /// Gets the Licenses.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns></returns>
        public IList GetLicenses(params object[] args)
        {
            // args[0] must be the Guid as a string. A null value, another type, or a badly formed
            // string throws here.
            Guid purchaseOrderGuid = new Guid((string)args[0]);

            PurchaseOrder purchaseOrder = this.GetPurchaseOrder(purchaseOrderGuid);

            IList items;
            using (Purchasing purchasing = PurchasingFactory.GetInstance(this.ClientCredentials))
            {
                using (this.DatabaseSession.Connect())
                {
                    // Licenses are matched by purchase order number, not by its Guid or id.
                    SoftwareLicenseCollection licenses = purchasing.FindSoftwareLicenses(this.DatabaseSession, purchaseOrder.Number);
                    items = (from license in licenses
                             select new SoftwareLicenseDTO(license)).ToList();
                }
            }
            return items;
        }

        /// <summary>
        /// Gets the line item.
        /// </summary>
        /// <param name="args">The args.</param>
        /// <returns></returns>
        public IList GetLineItems(params object[] args)
        {
            Guid purchaseOrderGuid = new Guid((string)args[0]);
            
            PurchaseOrder purchaseOrder = this.GetPurchaseOrder(purchaseOrderGuid);

            // Line items come from the purchase order already held in memory, so no database call
            // is made.
            var items = (from lineItem in purchaseOrder.LineItems
                         select new LineItemDTO(lineItem)).ToList();

            return items;
        }
    }
}
