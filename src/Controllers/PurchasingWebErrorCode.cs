namespace TrackIt.Application.Web.TrackItWeb.Controllers
{
    using System;

    using TrackIt.Framework.ErrorHandling;

    /// <summary>
    /// Error codes for Web Purchasing project
    /// </summary>
    public sealed class PurchasingWebErrorCode : ErrorCode
    {
        #region Constructors (Private)

        /// <summary>
        /// Instantiate a new Purchasing Error Code, this is private to prevent instantiation.
        /// </summary>
        /// <param name="code">Code of the error.</param>
        private PurchasingWebErrorCode(String code)
            : base(code)
        { }

        #endregion

        #region Fields (Static)

        /// <summary>
        /// Error retrieving PO Preview
        /// </summary>
        [DefaultErrorMessage("Error retrieving preview note for Purchase Order {0}.")]
        public static readonly PurchasingWebErrorCode GetPurchaseOrderPreviewNote = new PurchasingWebErrorCode("Web.Purchasing.001");

        /// <summary>
        /// Error Printing PO
        /// </summary>
        [DefaultErrorMessage("Failed to print Purchase Order {0}.")]
        public static readonly PurchasingWebErrorCode PrintPurchaseOrder = new PurchasingWebErrorCode("Web.Purchasing.002");

        /// <summary>
        /// Error opening PO
        /// </summary>
        [DefaultErrorMessage("Failed to open Purchase Order {0}.")]
        public static readonly PurchasingWebErrorCode OpenPurchaseOrder = new PurchasingWebErrorCode("Web.Purchasing.003");

        /// <summary>
        /// Error unlocking PO
        /// </summary>
        [DefaultErrorMessage("Failed to unlock Purchase Order {0}.")]
        public static readonly PurchasingWebErrorCode UnlockPurchaseOrder = new PurchasingWebErrorCode("Web.Purchasing.004");

        /// <summary>
        /// Error saving PO.
        /// </summary>
        [DefaultErrorMessage("Error saving Purchase Order.")]
        public static readonly PurchasingWebErrorCode SavePurchaseOrder = new PurchasingWebErrorCode("Web.Purchasing.005");

        /// <summary>
        /// Error validating PO number
        /// </summary>
        [DefaultErrorMessage("Error validating Purchase Order Number.")]
        public static readonly PurchasingWebErrorCode ValidatePurchaseOrderNumber = new PurchasingWebErrorCode("Web.Purchasing.006");

        /// <summary>
        /// Error opening LI.
        /// </summary>
        [DefaultErrorMessage("Error opening Line Item {0}.")]
        public static readonly PurchasingWebErrorCode OpenLineItem = new PurchasingWebErrorCode("Web.Purchasing.007");

        /// <summary>
        /// Error creating new PO
        /// </summary>
        [DefaultErrorMessage("Error creating new Purchase Order.")]
        public static readonly PurchasingWebErrorCode NewPurchaseOrder = new PurchasingWebErrorCode("Web.Purchasing.008");

        /// <summary>
        /// Error deleting PO
        /// </summary>
        [DefaultErrorMessage("Error deleting Purchase Order(s).")]
        public static readonly PurchasingWebErrorCode DeletePurchaseOrders = new PurchasingWebErrorCode("Web.Purchasing.009");

        /// <summary>
        /// Error copying PO
        /// </summary>
        [DefaultErrorMessage("Error copying Purchase Order.")]
        public static readonly PurchasingWebErrorCode CopyPurchaseOrder = new PurchasingWebErrorCode("Web.Purchasing.010");

        /// <summary>
        /// Error creating new PO requestor email
        /// </summary>
        [DefaultErrorMessage("Error creating new Requestor Email.")]
        public static readonly PurchasingWebErrorCode NewRequestorEmail = new PurchasingWebErrorCode("Web.Purchasing.011");

        /// <summary>
        /// Error creating new PO vendor email
        /// </summary>
        [DefaultErrorMessage("Error creating new Vendor Email.")]
        public static readonly PurchasingWebErrorCode NewVendorEmail = new PurchasingWebErrorCode("Web.Purchasing.012");

        /// <summary>
        /// Error deleting LI.
        /// </summary>
        [DefaultErrorMessage("Error deleting Line Item {0}.")]
        public static readonly PurchasingWebErrorCode DeleteLineItem = new PurchasingWebErrorCode("Web.Purchasing.013");

        /// <summary>
        /// Error saving LI.
        /// </summary>
        [DefaultErrorMessage("Error saving Line Item.")]
        public static readonly PurchasingWebErrorCode SaveLineItem = new PurchasingWebErrorCode("Web.Purchasing.014");

        /// <summary>
        /// Error adding LI.
        /// </summary>
        [DefaultErrorMessage("Error adding Line Item.")]
        public static readonly PurchasingWebErrorCode AddLineItem = new PurchasingWebErrorCode("Web.Purchasing.015");

        /// <summary>
        /// Error update PO billing information.
        /// </summary>
        [DefaultErrorMessage("Error updating Purchase Order billing information.")]
        public static readonly PurchasingWebErrorCode HandleCostChanged = new PurchasingWebErrorCode("Web.Purchasing.016");

        #endregion
    }
}
