/*
 * Carries a purchase order line item to and from a form. The LineItem constructor copies fields
 * through FromLineItem, and the DBSession constructor also sets HasTitle from the purchasing
 * service. UpdateLineItem writes back only the part number, quantity, price and the receive and
 * license-creation settings. Counts that are null on the line item become 0 in the DTO.
 */
using TrackIt.Application.Web.TrackItWeb.Models.Common;
using TrackIt.Business.Purchasing;
using TrackIt.Core.BOM.Purchasing;
using TrackIt.Core.DataAccess;

namespace TrackIt.Application.Web.TrackItWeb.Models.Purchasing
{
    /// <summary>
    /// Line item details.
    /// </summary>
    public class LineItemDTO : BaseDTO
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LineItemDTO"/> class.
        /// </summary>
        public LineItemDTO()
        {
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="LineItemDTO"/> class.
        /// </summary>
        /// <param name="lineItem">The line item.</param>
        public LineItemDTO(LineItem lineItem)
        {
            this.FromLineItem(lineItem);
        }
        
        /// <summary>
        /// Chains to the LineItem constructor first, so all fields are filled before the title
        /// lookup; the purchasing instance is disposed as soon as HasTitle is set.
        /// </summary>
        public LineItemDTO(DBSession dbSession, LineItem lineItem)
            : this(lineItem)
        {
            using (TrackIt.Business.Purchasing.Purchasing purchasing = PurchasingFactory.GetInstance(dbSession.Credentials))
            {
                this.HasTitle = purchasing.IsAssociatedWithTitle(dbSession, lineItem);
            }
        }

        public int Id { get; set; }

        public int CurrentItemReceiveCount { get; set; }

        public bool IsFullyReceived { get; set; }

        public int? ItemsCreatedCount { get; set; }

        public int? ItemsReceivedCount { get; set; }

        public int? LicenseCount { get; set; }

        public LicenseCreationMethod LicenseCreationMethod { get; set; }

        public int? LicensesCreatedCount { get; set; }

        public string Manufacturer { get; set; }

        public string ProductName { get; set; }

        public string PartNumber { get; set; }

        public string Type { get; set; }

        public double? Price { get; set; }

        public string PurchaseOrderNumber { get; set; }

        public int? Quantity { get; set; }

        public bool ShouldCreateSoftwareLicenses { get; set; }

        public bool ShouldCreateTrackedItems { get; set; }

        public double Total { get; set; }

        /// <summary>
        /// Stays null unless the DBSession constructor ran, since only it assigns this value.
        /// </summary>
        public bool? HasTitle { get; private set; }

        /// <summary>
        /// Updates the line item.
        /// </summary>
        /// <param name="lineItem">Line item.</param>
        public void UpdateLineItem(LineItem lineItem)
        {
            // Manufacturer, product name, type, order number, Total, IsFullyReceived and the
            // created and received counts are not written back; the line item keeps its own values
            // for them.
            lineItem.ProductInformation.PartNumber = this.PartNumber;
            lineItem.Quantity = this.Quantity;
            lineItem.Price = this.Price;

            lineItem.CurrentItemReceiveCount = this.CurrentItemReceiveCount;
            lineItem.ShouldCreateTrackedItems = this.ShouldCreateTrackedItems;
            lineItem.ShouldCreateSoftwareLicenses = this.ShouldCreateSoftwareLicenses;
            lineItem.LicenseCreationMethod = this.LicenseCreationMethod;
            lineItem.LicenseCount = this.LicenseCount;
        }

        private void FromLineItem(LineItem lineItem)
        {
            this.Id = lineItem.Id;
            this.CurrentItemReceiveCount = lineItem.CurrentItemReceiveCount;
            this.IsFullyReceived = lineItem.IsFullyReceived;
            // The ?? 0 turns a missing count into 0, so the DTO cannot tell an absent count from a
            // real zero.
            this.ItemsCreatedCount = lineItem.ItemsCreatedCount ?? 0;
            this.ItemsReceivedCount = lineItem.ItemsReceivedCount ?? 0;
            this.LicenseCount = lineItem.LicenseCount ?? 0;
            this.LicenseCreationMethod = lineItem.LicenseCreationMethod;
            this.LicensesCreatedCount = lineItem.LicensesCreatedCount ?? 0;
            this.Manufacturer = lineItem.ProductInformation.Manufacturer;
            this.ProductName = lineItem.ProductInformation.Name;
            this.PartNumber = lineItem.ProductInformation.PartNumber;
            this.Type = lineItem.ProductInformation.Type;
            this.Price = lineItem.Price;
            this.PurchaseOrderNumber = lineItem.PurchaseOrderNumber;
            // A line item with null Quantity shows 0 here, and a later UpdateLineItem writes 0,
            // not null, back to it; LicenseCount behaves the same way.
            this.Quantity = lineItem.Quantity ?? 0;
            this.ShouldCreateSoftwareLicenses = lineItem.ShouldCreateSoftwareLicenses;
            this.ShouldCreateTrackedItems = lineItem.ShouldCreateTrackedItems;
            this.Total = lineItem.Total;
        }
    }
}
