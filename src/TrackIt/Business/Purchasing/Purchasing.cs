using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.Notification;
using TrackIt.Core.BOM.Purchasing;
using TrackIt.Core.BOM.SoftwareLicensing;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;
using TrackIt.Core.Localization;
using TrackIt.Core.Security;
using TrackIt.Utility.Common;

namespace TrackIt.Business.Purchasing
{
    /// <summary>
    /// The purchasing business service: purchase orders, their line items and totals, receiving,
    /// copies, deletes, and the e-mail that goes with an order.
    /// </summary>
    public class Purchasing : IDisposable
    {
        /// <summary>
        /// The number the first order gets when no stored order has a numeric number.
        /// </summary>
        private const int FirstPurchaseOrderNumber = 1001;

        /// <summary>
        /// The label of the e-mail subject: order number {0} and short comment {1}.
        /// </summary>
        private const int EmailSubjectLabelId = 9234;

        public Purchasing(SecurityCredentials credentials)
        {
            Credentials = credentials;
        }

        protected SecurityCredentials Credentials { get; private set; }

        #region Purchase orders

        /// <summary>
        /// Makes a new, unsaved purchase order. With defaults, it gets the next free number and
        /// today as its created date.
        /// </summary>
        public PurchaseOrder BuildPurchaseOrder(DBSession dbSession, bool setDefaults)
        {
            var purchaseOrder = new PurchaseOrder();
            if (setDefaults)
            {
                purchaseOrder.Number = GetNextPurchaseOrderNumber(dbSession);
                purchaseOrder.CreatedDate = DateTime.Now;
            }
            return purchaseOrder;
        }

        public PurchaseOrder GetPurchaseOrder(DBSession dbSession, int id)
        {
            return GetPurchaseOrder(dbSession, id, false);
        }

        /// <summary>
        /// Gets the stored order; with lock, the order is locked for the session's technician,
        /// and when another technician holds it, WasLocked is false and LockedBy names the holder.
        /// </summary>
        public PurchaseOrder GetPurchaseOrder(DBSession dbSession, int id, bool lockPurchaseOrder)
        {
            PurchaseOrder purchaseOrder;
            using (dbSession.Connect())
            {
                purchaseOrder = dbSession.Get<PurchaseOrder>(id);
                if (purchaseOrder == null)
                {
                    throw new ObjectNotFoundException("PurchaseOrder", id);
                }
                if (lockPurchaseOrder)
                {
                    dbSession.Lock(purchaseOrder);
                }
            }
            return purchaseOrder;
        }

        /// <summary>
        /// Releases the technician's lock on the order; false when another technician holds it.
        /// </summary>
        public bool UnlockPurchaseOrder(DBSession dbSession, PurchaseOrder purchaseOrder)
        {
            using (dbSession.Connect())
            {
                return dbSession.Unlock(purchaseOrder);
            }
        }

        /// <summary>
        /// Gets the stored orders whose number is the given one (case and surrounding blanks
        /// ignored).
        /// </summary>
        public PurchaseOrderCollection GetPurchaseOrderByNumber(DBSession dbSession, string number)
        {
            var wanted = (number ?? string.Empty).Trim();
            using (dbSession.Connect())
            {
                return new PurchaseOrderCollection(dbSession.Query<PurchaseOrder>()
                    .Where(o => string.Equals((o.Number ?? string.Empty).Trim(), wanted, StringComparison.OrdinalIgnoreCase)));
            }
        }

        /// <summary>
        /// Deletes the orders that may go. An order is kept when it is closed or another
        /// technician holds it (InvalidStatus), or when items of it were received
        /// (HasReceivedItems); ids with no order are passed over.
        /// </summary>
        public DeletePurchaseOrdersOutcome DeletePurchaseOrders(DBSession dbSession, IdCollection ids)
        {
            Authorize(PurchasingSecurableOperations.DeletePurchaseOrder);
            var outcome = new DeletePurchaseOrdersOutcome();
            using (dbSession.Connect())
            {
                foreach (var id in (ids ?? new IdCollection()).Distinct())
                {
                    var purchaseOrder = dbSession.Get<PurchaseOrder>(id);
                    if (purchaseOrder == null)
                    {
                        continue;
                    }
                    if (!dbSession.Lock(purchaseOrder) || purchaseOrder.ReceivedDate.HasValue)
                    {
                        outcome[id] = DeletePurchaseOrderFailureReason.InvalidStatus;
                    }
                    else if (purchaseOrder.LineItems.Any(i => (i.ItemsReceivedCount ?? 0) > 0))
                    {
                        outcome[id] = DeletePurchaseOrderFailureReason.HasReceivedItems;
                    }
                    else
                    {
                        dbSession.Delete<PurchaseOrder>(id);
                        dbSession.Unlock(purchaseOrder);
                        continue;
                    }
                    // A lock taken only for this check is released; one the technician held
                    // before stays.
                    if (purchaseOrder.WasLocked && !purchaseOrder.WasAlreadyLockedBySelf)
                    {
                        dbSession.Unlock(purchaseOrder);
                    }
                }
            }
            return outcome;
        }

        /// <summary>
        /// Stores copies of the order, each under the next free number and with today as its
        /// created date; line items are copied when asked, with nothing received or created yet.
        /// </summary>
        /// <returns>The ids of the copies.</returns>
        public IdCollection CopyPurchaseOrder(DBSession dbSession, int id, int numberOfCopies, bool copyLineItems)
        {
            Authorize(PurchasingSecurableOperations.AddPurchaseOrder);
            var ids = new IdCollection();
            using (dbSession.Connect())
            {
                var original = GetPurchaseOrder(dbSession, id);
                var json = JsonConvert.SerializeObject(original);
                for (int i = 0; i < numberOfCopies; i++)
                {
                    var copy = JsonConvert.DeserializeObject<PurchaseOrder>(json, new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
                    copy.Id = 0;
                    copy.Number = GetNextPurchaseOrderNumber(dbSession);
                    copy.CreatedDate = DateTime.Now;
                    copy.ReceivedDate = null;
                    copy.Attachments.Clear();
                    if (copyLineItems)
                    {
                        foreach (var lineItem in copy.LineItems)
                        {
                            lineItem.PurchaseOrderNumber = copy.Number;
                            lineItem.ItemsReceivedCount = null;
                            lineItem.ItemsCreatedCount = null;
                            lineItem.LicensesCreatedCount = null;
                        }
                    }
                    else
                    {
                        copy.LineItems.Clear();
                    }
                    CalculateTotal(copy);
                    dbSession.Save(copy);
                    ids.Add(copy.Id);
                }
            }
            return ids;
        }

        /// <summary>
        /// Works out the sub-total (sum of the line totals), the sales tax (tax rate percent of
        /// the sub-total, to the cent) and the total (sub-total, shipping, tax and adjustment).
        /// </summary>
        public void CalculateTotal(PurchaseOrder purchaseOrder)
        {
            var billing = purchaseOrder.BillingInformation;
            double subTotal = purchaseOrder.LineItems.Sum(i => i.Total);
            double salesTax = Math.Round(subTotal * (billing.TaxRate ?? 0) / 100.0, 2, MidpointRounding.AwayFromZero);
            billing.SubTotal = subTotal;
            billing.SalesTax = salesTax;
            billing.Total = subTotal + (billing.ShippingCost ?? 0) + salesTax + (billing.PriceAdjustment ?? 0);
        }

        #endregion

        #region Line items and receiving

        /// <summary>
        /// Completes a line item added to an order: one item unless a quantity was given.
        /// </summary>
        public LineItem CreateLineItem(DBSession dbSession, LineItem lineItem)
        {
            if (!lineItem.Quantity.HasValue)
            {
                lineItem.Quantity = 1;
            }
            return lineItem;
        }

        /// <summary>
        /// Gets whether the line item's product is one of the software titles, so licences can be
        /// made for it.
        /// </summary>
        public bool IsAssociatedWithTitle(DBSession dbSession, LineItem lineItem)
        {
            var productName = lineItem.ProductInformation.Name;
            if (string.IsNullOrEmpty(productName))
            {
                return false;
            }
            using (dbSession.Connect())
            {
                return dbSession.Query<SoftwareTitle>().Any(t => string.Equals(t.Name, productName, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Records that count more items of the line were received.
        /// </summary>
        public void Receive(DBSession dbSession, LineItem lineItem, int count)
        {
            lineItem.ItemsReceivedCount = (lineItem.ItemsReceivedCount ?? 0) + count;
        }

        /// <summary>
        /// Records every ordered item as received, and the order as received today when it has no
        /// received date.
        /// </summary>
        public void ReceiveAllItems(DBSession dbSession, PurchaseOrder purchaseOrder)
        {
            foreach (var lineItem in purchaseOrder.LineItems)
            {
                int missing = (lineItem.Quantity ?? 0) - (lineItem.ItemsReceivedCount ?? 0);
                if (missing > 0)
                {
                    Receive(dbSession, lineItem, missing);
                }
            }
            if (!purchaseOrder.ReceivedDate.HasValue)
            {
                purchaseOrder.ReceivedDate = DateTime.Now;
            }
        }

        /// <summary>
        /// Gets the software licences bought with the order of the number.
        /// </summary>
        public SoftwareLicenseCollection FindSoftwareLicenses(DBSession dbSession, string purchaseOrderNumber)
        {
            using (dbSession.Connect())
            {
                return new SoftwareLicenseCollection(dbSession.Query<SoftwareLicense>()
                    .Where(l => l.PurchaseInformation != null && !string.IsNullOrEmpty(purchaseOrderNumber)
                        && l.PurchaseInformation.PurchaseOrderNumber == purchaseOrderNumber));
            }
        }

        #endregion

        #region E-mail

        /// <summary>
        /// Builds the e-mail about the order to the address: the subject names the order number
        /// and its comment, the body carries the order's note.
        /// </summary>
        public Message BuildPurchaseOrderEmail(PurchaseOrder purchaseOrder, string toAddress)
        {
            var message = new Message();
            if (!string.IsNullOrEmpty(toAddress))
            {
                message.ToAddresses.Add(toAddress);
            }
            var subjectFormat = new Localizer(null).GetLabelLocalized(EmailSubjectLabelId);
            message.Subject = string.Format(CultureInfo.CurrentCulture, subjectFormat, purchaseOrder.Number,
                StringUtility.Shorten(purchaseOrder.Comment, 30, 1, "..."));
            message.Body = purchaseOrder.Note;
            return message;
        }

        #endregion

        public void Dispose()
        {
        }

        /// <summary>
        /// Gets the next number: one more than the highest numeric number stored.
        /// </summary>
        private static string GetNextPurchaseOrderNumber(DBSession dbSession)
        {
            using (dbSession.Connect())
            {
                int highest = FirstPurchaseOrderNumber - 1;
                foreach (var purchaseOrder in dbSession.Query<PurchaseOrder>())
                {
                    int number;
                    if (int.TryParse(purchaseOrder.Number, NumberStyles.None, CultureInfo.InvariantCulture, out number) && number > highest)
                    {
                        highest = number;
                    }
                }
                return (highest + 1).ToString(CultureInfo.InvariantCulture);
            }
        }

        private void Authorize(SecurableOperation operation)
        {
            using (var security = SecurityFactory.GetInstance())
            {
                if (!security.IsAuthorized(Credentials, operation, SecurableOperationPermission.Execute))
                {
                    throw new AuthorizationException();
                }
            }
        }
    }
}
