/*
 * Keeps per-user web state in the session under fixed keys. This state is the user preferences,
 * dictionaries of connected objects keyed by Guid, and the client's opened tabs. Each dictionary
 * property creates and stores an empty dictionary on first access, so later reads in the same
 * session return that same instance. HelpDeskControllerService and PurchasingControllerService add
 * and remove entries through these dictionaries, and their changes persist without any setter.
 */
namespace TrackIt.Application.Web.TrackItWeb.Controllers
{
    using System.Collections.Generic;

    using TrackIt.Application.Web.Base.Controllers;
    using TrackIt.Application.Web.TrackItWeb.Models;
    using TrackIt.Application.Web.TrackItWeb.Models.HelpDesk;
    using TrackIt.Application.Web.TrackItWeb.Models.Inventory;
    using TrackIt.Application.Web.TrackItWeb.Models.Library;
    using TrackIt.Application.Web.TrackItWeb.Models.Purchasing;
    using TrackIt.Core.BOM.HelpDesk;
    using TrackIt.Core.BOM.Purchasing;

    public class SessionHelper : SessionHelperBase
    {
        /// <summary>
        /// The keys are constants, so any SessionHelper built over the same session store,
        /// including the new instance GridController creates per call, sees the values stored by
        /// earlier instances.
        /// </summary>
        private const string UserPreferencesSessionKey = "__UserPreferences__";
        private const string ConnectedAssetsSessionKey = "__ConnectedAssets__";
        private const string ConnectedWorkOrdersSessionKey = "__ConnectedWorkOrders__";
        private const string ConnectedPurchaseOrdersSessionKey = "__ConnectedPurchaseOrders__";
        private const string ConnectedLibraryItemsSessionKey = "__ConnectedLibraryItems__";
        private const string IsMobileSessionKey = "__IsMobile__";
        private const string ClientOpenedTabsKey = "__ClientOpenedTabs__";

        /// <summary>
        /// Initializes a new instance of the <see cref="SessionHelper"/> class.
        /// </summary>
        /// <param name="controller">The controller.</param>
        public SessionHelper(TrackItController controller) : base(controller)
        {
        }

        /// <summary>
        /// Gets or sets the user preferences.
        /// </summary>
        /// <value>The user preferences.</value>
        internal WebUserPreferences WebUserPreferences
        {
            // Returns null until a value is set; GridController then falls back to the default
            // preferences.
            get { return (WebUserPreferences)this.Session[UserPreferencesSessionKey]; }
            set { this.Session[UserPreferencesSessionKey] = value; }
        }


        /// <summary>
        /// Gets the connected Assets.
        /// </summary>
        /// <value>The connected Assets.</value>
        internal Dictionary<System.Guid, ConnectedAsset> ConnectedAssets
        {
            get
            {
                // The null check makes creation lazy: the first read stores a new empty
                // dictionary, and later reads return that dictionary unchanged.
                if (this.Session[ConnectedAssetsSessionKey] == null)
                {
                    this.Session[ConnectedAssetsSessionKey] = new Dictionary<System.Guid, ConnectedAsset>();
                }
                return (Dictionary<System.Guid, ConnectedAsset>)this.Session[ConnectedAssetsSessionKey];
            }
        }

        /// <summary>
        /// Gets the connected WorkOrders.
        /// </summary>
        /// <value>The connected WorkOrders.</value>
        internal Dictionary<System.Guid, ConnectedWorkOrder> ConnectedWorkOrders
        {
            get
            {
                if (this.Session[ConnectedWorkOrdersSessionKey] == null)
                {
                    // Entries are added by HelpDeskControllerService.StoreConnectedWorkOrder and
                    // removed by RemoveConnectedWorkOrder, which first closes the entry's
                    // DBSession if it is open.
                    this.Session[ConnectedWorkOrdersSessionKey] = new Dictionary<System.Guid, ConnectedWorkOrder>();
                }
                return (Dictionary<System.Guid, ConnectedWorkOrder>)this.Session[ConnectedWorkOrdersSessionKey];
            }
        }

        /// <summary>
        /// Gets the connected PurchaseOrders.
        /// </summary>
        /// <value>The connected PurchaseOrders.</value>
        internal Dictionary<System.Guid, ConnectedPurchaseOrder> ConnectedPurchaseOrders
        {
            get
            {
                if (this.Session[ConnectedPurchaseOrdersSessionKey] == null)
                {
                    // Entries are removed by
                    // PurchasingControllerService.RemoveConnectedPurchaseOrder, which first closes
                    // the entry's DBSession if it is open.
                    this.Session[ConnectedPurchaseOrdersSessionKey] = new Dictionary<System.Guid, ConnectedPurchaseOrder>();
                }
                return (Dictionary<System.Guid, ConnectedPurchaseOrder>)this.Session[ConnectedPurchaseOrdersSessionKey];
            }
        }

        /// <summary>
        /// Gets the connected LibraryItems.
        /// </summary>
        /// <value>The connected LibraryItems.</value>
        internal Dictionary<System.Guid, ConnectedLibraryItem> ConnectedLibraryItems
        {
            get
            {
                if (this.Session[ConnectedLibraryItemsSessionKey] == null)
                {
                    this.Session[ConnectedLibraryItemsSessionKey] = new Dictionary<System.Guid, ConnectedLibraryItem>();
                }
                return (Dictionary<System.Guid, ConnectedLibraryItem>)this.Session[ConnectedLibraryItemsSessionKey];
            }
        }

        /// <summary>
        /// Gets or sets the client opened tabs.
        /// </summary>
        /// <value>The client opened tabs.</value>
        public string ClientOpenedTabs
        {
            // Returns null when the tabs were never stored.
            get { return (string)this.Session[ClientOpenedTabsKey]; }
            set { this.Session[ClientOpenedTabsKey] = value; }
        }
    }
}
