/*
 * Serves the JSON and HTML endpoints that open, create, edit, copy, delete, print and email
 * purchase orders. Opening or creating an order gets its own new DBSession, and that session is
 * stored with the order in the controller service under the DTO's Guid. Later calls such as
 * line-item edits, cost changes and the email builders find the order by that Guid and change it
 * in memory. UnlockPurchaseOrder drops the stored order and clears its pending attachments. Other
 * actions use the request's DatabaseSession with a Purchasing manager that is disposed per call.
 * Most actions wrap failures in JsonActionException with an action-specific error code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Helpers;
using System.Web.Mvc;

using CrystalDecisions.Shared;
using TrackIt.Application.Web.Base.Controllers;
using TrackIt.Application.Web.Base.Models;
using TrackIt.Application.Web.Framework.Common;
using TrackIt.Application.Web.Framework.Mvc;
using TrackIt.Application.Web.Framework.Mvc.Attribute;
using TrackIt.Application.Web.TrackItWeb.Models.Purchasing;
using TrackIt.Business.HelpDesk;
using TrackIt.Business.Inventory;
using TrackIt.Business.Purchasing;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.BOM.Common;
using TrackIt.Core.BOM.Inventory;
using TrackIt.Core.BOM.Notification;
using TrackIt.Core.BOM.Purchasing;
using TrackIt.Core.DAO.Administration;
using TrackIt.Core.DataAccess;
using TrackIt.Core.Licensing;
using TrackIt.Utility.Common;
using TrackIt.Utility.Common.Logging;
using TrackIt.Application.Web.TrackItWeb.Models.Application;

namespace TrackIt.Application.Web.TrackItWeb.Controllers
{
	public class PurchasingController : TrackItWebController
	{

		/// <summary>
		/// The cast holds because CreateService below always builds a PurchasingControllerService.
		/// </summary>
		private PurchasingControllerService Service
		{
			get
			{
				return (PurchasingControllerService)base.Service;
			}
		}

		protected override TrackItControllerService CreateService()
		{
			return new PurchasingControllerService(this);
		}

		[Compress]
		[RequiresDBSession]
		public JsonResult GetPurchaseOrderPreviewNote(int id)
		{
			JsonResult result;
			try
			{
				// A read-only lookup, so it uses the shared request session instead of a stored
				// order's session.
				using (base.DatabaseSession.Connect())
				using (Purchasing purchasingManager = PurchasingFactory.GetInstance(base.ClientCredentials))
				{
					PurchaseOrder purchaseOrder = purchasingManager.GetPurchaseOrder(base.DatabaseSession, id);
					// The note is cut by StringUtility.Shorten with the limits 500 and 5 and a
					// "..." suffix, so the preview stays small whatever the note's length.
					result = base.JsonSuccessResult(new
					{
						Note = StringUtility.Shorten(purchaseOrder.Note, 500, 5, "...")
					});
				}
			}
			catch (Exception ex)
			{
				throw new JsonActionException(ex, PurchasingWebErrorCode.GetPurchaseOrderPreviewNote, id);
			}
			return result;
		}

		[Compress]
		public ContentResult PrintPurchaseOrder()
		{
			string html;
			// Declared outside the try so the error report can still include the ids; it stays
			// null if decoding the "ids" parameter fails.
			IdCollection idCollection = null;
			try
			{
				// The "ids" request parameter is a JSON string that is decoded into an
				// IdCollection.
				idCollection = Json.Decode<IdCollection>(TrackItBaseController.GetRequestParam<string>(base.Request, "ids", null));
				ReportControllerService reportControllerService = new ReportControllerService(this);
				// Renders the "PO_po.rpt" report filtered on PURCHASE.ID for the decoded ids, as
				// embedded PDF HTML.
				html = reportControllerService.CreateEmbeddedPdfReport("PO_po.rpt", "PURCHASE.ID", idCollection);
			}
			catch (Exception ex)
			{
				// Failures come back as an HTML error page instead of a thrown exception, so this
				// action always returns content.
				html = base.BuildErrorHtmlReport(ex, PurchasingWebErrorCode.PrintPurchaseOrder, idCollection);
			}
			return base.Content(html);
		}

		[Compress]
		[RequiresDBSession]
		public JsonResult OpenPurchaseOrder(int id)
		{
			JsonResult result;
			try
			{
				// A new session, separate from the request session, because it is stored with the
				// order and reused by later requests; the using below scopes only the object that
				// Connect returns.
				DBSession orderSession = DBSession.OpenNew(base.ClientCredentials);
				using (orderSession.Connect())
				using (Purchasing purchasingManager = PurchasingFactory.GetInstance(base.ClientCredentials))
				{
					PurchaseOrder purchaseOrder = purchasingManager.GetPurchaseOrder(orderSession, id, true);
					PurchaseOrderDTO purchaseOrderDTO = new PurchaseOrderDTO(purchaseOrder, base.ClientCredentials);
					// The DTO's Guid is the key the client must send back to UnlockPurchaseOrder,
					// OpenLineItem, the save and delete line-item actions and the email actions.
					this.Service.StoreConnectedPurchaseOrder(purchaseOrderDTO.Guid, new ConnectedPurchaseOrder(orderSession, purchaseOrder));
					result = base.JsonSuccessResult(purchaseOrderDTO);
				}
			}
			catch (Exception ex)
			{
				throw new JsonActionException(ex, PurchasingWebErrorCode.OpenPurchaseOrder, id);
			}
			return result;
		}

		[RequiresDBSession]
		public JsonResult UnlockPurchaseOrder(Guid guid)
		{
			Exception unhandledException = null;
			JsonResult result;
			try
			{
				// When the stored order's Id is not positive, the database step is skipped and
				// only the cleanup in finally runs.
				int id = this.Service.GetPurchaseOrder(guid).Id;
				if (id > 0)
				{
					using (base.DatabaseSession.Connect())
					using (Purchasing purchasingManager = PurchasingFactory.GetInstance(base.ClientCredentials))
					{
						// Reloads the order through the request session; the unlock is then
						// applied to this fresh copy.
						PurchaseOrder purchaseOrder = purchasingManager.GetPurchaseOrder(base.DatabaseSession, id, true);
						// The && short-circuits, so an unlock is tried only when WasLocked is set,
						// and a false result from the unlock becomes a HelpDeskException.
						if (purchaseOrder.WasLocked && !purchasingManager.UnlockPurchaseOrder(base.DatabaseSession, purchaseOrder))
						{
							throw new HelpDeskException(DataAccessErrorCode.EntityUnlockError, "PurchaseOrder", purchaseOrder.Id);
						}
					}
				}
				result = base.JsonSuccessResult();
			}
			catch (Exception ex)
			{
				// Kept so the finally block knows an error is already propagating.
				unhandledException = new JsonActionException(ex, PurchasingWebErrorCode.UnlockPurchaseOrder, guid);
				throw unhandledException;
			}
			finally
			{
				// Cleanup runs on success and on failure. A cleanup error is thrown only when
				// nothing else failed; otherwise it is just logged, so the first exception is not
				// masked.
				try
				{
					this.Service.RemoveConnectedPurchaseOrder(guid);
					base.AttachmentService.ClearPendingAttachments(guid, BaseAttachmentType.PurchaseOrderAttachment);
				}
				catch (Exception ex)
				{
					JsonActionException cleanupException = new JsonActionException(ex, HelpDeskWebErrorCode.ClearPendingAttachments, guid);
					if (unhandledException == null)
					{
						throw cleanupException;
					}
					Log.Error(cleanupException);
				}
			}
			return result;
		}

		/// <summary>
		/// A set ReceivedDate sends the whole order to ReceiveAllItems; otherwise only the lines
		/// with a positive pending count are received one by one.
		/// </summary>
		private void CommitReceiveItems(DBSession dbSession, PurchaseOrder purchaseOrder)
		{
			if (purchaseOrder.ReceivedDate.HasValue)
			{
				this.ReceiveAllItems(dbSession, purchaseOrder);
			}
			else
			{
				this.ReceiveItems(dbSession, purchaseOrder);
			}
		}

		private void ReceiveAllItems(DBSession dbSession, PurchaseOrder purchaseOrder)
		{
			foreach (LineItem lineItem in purchaseOrder.LineItems)
			{
				// Every line's pending count is zeroed before the whole order is handed to
				// ReceiveAllItems.
				lineItem.CurrentItemReceiveCount = 0;
			}
			using (Purchasing purchasingManager = PurchasingFactory.GetInstance(base.ClientCredentials))
			{
				purchasingManager.ReceiveAllItems(dbSession, purchaseOrder);
			}
		}

		private void ReceiveItems(DBSession dbSession, PurchaseOrder purchaseOrder)
		{
			using (Purchasing purchasingManager = PurchasingFactory.GetInstance(base.ClientCredentials))
			{
				foreach (LineItem lineItem in purchaseOrder.LineItems)
				{
					// Example: a line with count 3 calls Receive with 3 and is then reset to 0, so
					// a second call does not receive it again; lines at 0 or below are skipped.
					if (lineItem.CurrentItemReceiveCount > 0)
					{
						purchasingManager.Receive(dbSession, lineItem, lineItem.CurrentItemReceiveCount);
						lineItem.CurrentItemReceiveCount = 0;
					}
				}
			}
		}

		[Compress]
		public JsonResult NewPurchaseOrder()
		{
			JsonResult result;
			try
			{
				// Same pattern as OpenPurchaseOrder, except the order is built new rather than
				// loaded.
				DBSession orderSession = DBSession.OpenNew(base.ClientCredentials);
				using (orderSession.Connect())
				using (Purchasing purchasingManager = PurchasingFactory.GetInstance(base.ClientCredentials))
				{
					PurchaseOrder purchaseOrder = purchasingManager.BuildPurchaseOrder(orderSession, true);
					PurchaseOrderDTO purchaseOrderDTO = new PurchaseOrderDTO(purchaseOrder, base.ClientCredentials);
					this.Service.StoreConnectedPurchaseOrder(purchaseOrderDTO.Guid, new ConnectedPurchaseOrder(orderSession, purchaseOrder));
					result = base.JsonSuccessResult(purchaseOrderDTO);
				}
			}
			catch (Exception ex)
			{
				throw new JsonActionException(ex, PurchasingWebErrorCode.NewPurchaseOrder);
			}
			return result;
		}

		[RequiresDBSession]
		[Compress]
		[ValidateInput(false)]
		public JsonResult ValidatePurchaseOrderNumber(int id, string purchaseOrderNumber)
		{
			JsonResult result;
			try
			{
				using (Purchasing purchasingManager = PurchasingFactory.GetInstance(base.ClientCredentials))
				using (base.DatabaseSession.Connect())
				{
					PurchaseOrderCollection purchaseOrderByNumber = purchasingManager.GetPurchaseOrderByNumber(base.DatabaseSession, purchaseOrderNumber);
					result = base.JsonSuccessResult(new
					{
						IsDuplicated = ((purchaseOrderByNumber.Count == 1 && id != purchaseOrderByNumber[0].Id) || purchaseOrderByNumber.Count > 1)
					});
				}
			}
			catch (Exception ex)
			{
				throw new JsonActionException(ex, PurchasingWebErrorCode.ValidatePurchaseOrderNumber);
			}
			return result;
		}

		[RequiresDBSession]
		[Compress]
		public JsonResult OpenLineItem(Guid guid, int id)
		{
			JsonResult result;
			try
			{
				PurchaseOrder purchaseOrder = this.Service.GetPurchaseOrder(guid);
				// Single throws when no line or more than one line has this id, and the error is
				// wrapped below.
				LineItem lineItem = purchaseOrder.LineItems.Single((LineItem i) => i.Id == id);
				using (base.DatabaseSession.Connect())
				{
					result = base.JsonSuccessResult(new LineItemDTO(base.DatabaseSession, lineItem));
				}
			}
			catch (Exception ex)
			{
				throw new JsonActionException(ex, PurchasingWebErrorCode.OpenLineItem, id);
			}
			return result;
		}

		[RequiresDBSession]
		public JsonResult DeletePurchaseOrders(IdCollection ids)
		{
			JsonResult result;
			try
			{
				using (base.DatabaseSession.Connect())
				using (Purchasing purchasingManager = PurchasingFactory.GetInstance(base.ClientCredentials))
				{
					try
					{
						// All deletes run in one transaction on the request session.
						base.DatabaseSession.BeginTransaction();
						DeletePurchaseOrdersOutcome deletePurchaseOrdersOutcome = purchasingManager.DeletePurchaseOrders(base.DatabaseSession, ids);
						base.DatabaseSession.CommitTransaction();
						// The outcome pairs each order id with a failure reason; the response
						// gives one id list per reason, and an empty list means no order failed
						// for that reason.
						result = base.JsonSuccessResult(new
						{
							InvalidStatus = deletePurchaseOrdersOutcome
								.Where(o => o.Value == DeletePurchaseOrderFailureReason.InvalidStatus)
								.Select(o => o.Key),
							HasLinkedRequisitionOrders = deletePurchaseOrdersOutcome
								.Where(o => o.Value == DeletePurchaseOrderFailureReason.HasLinkedRequisitionOrders)
								.Select(o => o.Key),
							HasReceivedItems = deletePurchaseOrdersOutcome
								.Where(o => o.Value == DeletePurchaseOrderFailureReason.HasReceivedItems)
								.Select(o => o.Key)
						});
					}
					catch
					{
						// Rolls back first, then rethrows so the outer catch wraps the error with
						// the DeletePurchaseOrders code.
						base.RollbackTransaction();
						throw;
					}
				}
			}
			catch (Exception ex)
			{
				throw new JsonActionException(ex, PurchasingWebErrorCode.DeletePurchaseOrders);
			}
			return result;
		}

		[RequiresDBSession]
		public JsonResult CopyPurchaseOrder(int id, int numberOfCopies, bool copyLineItems)
		{
			JsonResult result;
			try
			{
				// The value returned by Connect is assigned to DatabaseSession and disposed at the
				// end of this using.
				using (base.DatabaseSession = base.DatabaseSession.Connect())
				using (Purchasing purchasingManager = PurchasingFactory.GetInstance(base.ClientCredentials))
				{
					try
					{
						base.DatabaseSession.BeginTransaction();
						// Makes numberOfCopies copies of order id inside the transaction and
						// returns the new ids.
						IdCollection ids = purchasingManager.CopyPurchaseOrder(base.DatabaseSession, id, numberOfCopies, copyLineItems);
						base.DatabaseSession.CommitTransaction();
						result = base.JsonSuccessResult(new
						{
							Ids = ids
						});
					}
					catch
					{
						base.RollbackTransaction();
						throw;
					}
				}
			}
			catch (Exception ex)
			{
				throw new JsonActionException(ex, PurchasingWebErrorCode.CopyPurchaseOrder);
			}
			return result;
		}

		[RequiresDBSession]
		[ValidateInput(false)]
		public JsonResult NewRequestorEmail(int id, string requestorFullName, Guid guid)
		{
			JsonResult result;
			try
			{
				// Looked up before the connection so a bad guid fails before any database work.
				PurchaseOrder purchaseOrder = this.Service.GetPurchaseOrder(guid);
				using (base.DatabaseSession = base.DatabaseSession.Connect())
				{
					// The sender is the current technician's email address.
					string fromAddress = TechnicianDAO.Instance().Convert(base.DatabaseSession, base.TechnicianInfo).Email.Address;
					string toAddress = string.Empty;
					// The recipient stays empty when no name is given or when no user has that
					// full name, because ObjectNotFoundException is swallowed.
					if (requestorFullName != null)
					{
						try
						{
							toAddress = UserDAO.Instance().GetByFullName(base.DatabaseSession, requestorFullName).Email.Address;
						}
						catch (ObjectNotFoundException)
						{
						}
					}
					Message message = null;
					using (Purchasing purchasingManager = PurchasingFactory.GetInstance(base.ClientCredentials))
					{
						// Only the Subject of the built message is used in the DTO.
						message = purchasingManager.BuildPurchaseOrderEmail(purchaseOrder, toAddress);
					}
					EmailDTO emailDTO = new EmailDTO
					{
						FromAddress = fromAddress,
						ToAddress = toAddress,
						Subject = message.Subject
					};
					// The PDF is attached under the new email's Guid, not the order's Guid, and
					// the report is filtered by the id parameter rather than the stored order's
					// Id.
					this.GenerateAndAttachPurchaseOrderReport(id, emailDTO.Guid);
					result = base.JsonSuccessResult(emailDTO);
				}
			}
			catch (Exception ex)
			{
				throw new JsonActionException(ex, PurchasingWebErrorCode.NewRequestorEmail);
			}
			return result;
		}

		[ValidateInput(false)]
		[RequiresDBSession]
		public JsonResult NewVendorEmail(int id, string vendorName, Guid guid)
		{
			JsonResult result;
			try
			{
				PurchaseOrder purchaseOrder = this.Service.GetPurchaseOrder(guid);
				using (base.DatabaseSession = base.DatabaseSession.Connect())
				{
					string fromAddress = TechnicianDAO.Instance().Convert(base.DatabaseSession, base.TechnicianInfo).Email.Address;
					string toAddress = string.Empty;
					if (vendorName != null)
					{
						try
						{
							// As with the requestor, an unknown vendor name leaves the recipient
							// empty.
							toAddress = VendorDAO.Instance().Get(base.DatabaseSession, vendorName).ContactInfo.Email.Address;
						}
						catch (ObjectNotFoundException)
						{
						}
					}
					string shortComment = StringUtility.Shorten(purchaseOrder.Comment, 30, 1, "...");
					string labelLocalized = base.Localizer.GetLabelLocalized(9234);
					// The subject comes from localized label 9234, formatted with the order number
					// and the comment shortened to 30 characters.
					string subject = string.Format(labelLocalized, purchaseOrder.Number, shortComment);
					EmailDTO emailDTO = new EmailDTO
					{
						FromAddress = fromAddress,
						ToAddress = toAddress,
						Subject = subject
					};
					this.GenerateAndAttachPurchaseOrderReport(id, emailDTO.Guid);
					result = base.JsonSuccessResult(emailDTO);
				}
			}
			catch (Exception ex)
			{
				throw new JsonActionException(ex, PurchasingWebErrorCode.NewVendorEmail);
			}
			return result;
		}

		[ValidateInput(false)]
		[Compress]
		[AcceptVerbs(HttpVerbs.Post)]
		public JsonResult SavePurchaseOrderLineItem(Guid guid)
		{
			JsonResult result;
			try
			{
				// The edited line comes as JSON in the "lineItem" form field; ValidateInput(false)
				// lets raw markup through.
				LineItemDTO lineItemDTO = Json.Decode<LineItemDTO>(base.Request["lineItem"]);
				PurchaseOrder purchaseOrder = this.Service.GetPurchaseOrder(guid);
				LineItem lineItem = purchaseOrder.LineItems.Single((LineItem i) => i.Id == lineItemDTO.Id);
				// Only the stored in-memory line is changed; nothing is written to the database
				// here.
				lineItemDTO.UpdateLineItem(lineItem);
				using (Purchasing purchasingManager = PurchasingFactory.GetInstance(base.ClientCredentials))
				{
					// Recomputes the billing figures after the edit; the response sends any null
					// figure as 0.
					purchasingManager.CalculateTotal(purchaseOrder);
				}
				double subTotal = purchaseOrder.BillingInformation.SubTotal.GetValueOrDefault();
				double shippingCost = purchaseOrder.BillingInformation.ShippingCost.GetValueOrDefault();
				double taxRate = purchaseOrder.BillingInformation.TaxRate.GetValueOrDefault();
				double salesTax = purchaseOrder.BillingInformation.SalesTax.GetValueOrDefault();
				double priceAdjustment = purchaseOrder.BillingInformation.PriceAdjustment.GetValueOrDefault();
				double total = purchaseOrder.BillingInformation.Total.GetValueOrDefault();
				result = base.JsonSuccessResult(new
				{
					SubTotal = subTotal,
					ShippingCost = shippingCost,
					TaxRate = taxRate,
					SalesTax = salesTax,
					PriceAdjustment = priceAdjustment,
					Total = total
				});
			}
			catch (Exception ex)
			{
				throw new JsonActionException(ex, PurchasingWebErrorCode.SaveLineItem);
			}
			return result;
		}

		[Compress]
		public JsonResult DeleteLineItem(Guid guid, int id)
		{
			JsonResult result;
			try
			{
				PurchaseOrder purchaseOrder = this.Service.GetPurchaseOrder(guid);
				// Removes the line from the stored order in memory only; Single throws when the id
				// does not match exactly one line.
				purchaseOrder.LineItems.Remove(purchaseOrder.LineItems.Single((LineItem i) => i.Id == id));
				result = base.JsonSuccessResult();
			}
			catch (Exception ex)
			{
				throw new JsonActionException(ex, PurchasingWebErrorCode.DeleteLineItem, id);
			}
			return result;
		}

		[RequiresDBSession]
		[Compress]
		[AcceptVerbs(HttpVerbs.Post)]
		public JsonResult AddPurchaseOrderLineItem(Guid guid, int productId)
		{
			JsonResult result;
			try
			{
				// Two sessions are used: the request session reads the product, and the order's
				// own stored session creates the line item.
				ConnectedPurchaseOrder connectedPurchaseOrder = this.Service.GetConnectedPurchaseOrder(guid);
				PurchaseOrder purchaseOrder = connectedPurchaseOrder.Object;
				DBSession dbSession = connectedPurchaseOrder.DBSession;
				// The new line is added to the stored order before the product lookup, so it stays
				// in the collection even if a later step fails.
				LineItem lineItem = purchaseOrder.LineItems.AddNew();
				lineItem.PurchaseOrderNumber = purchaseOrder.Number;
				using (Inventory inventoryManager = InventoryFactory.GetInstance(base.ClientCredentials))
				using (base.DatabaseSession.Connect())
				{
					Product product = inventoryManager.GetProduct(base.DatabaseSession, productId);
					// Without SummaryInfo only the price is copied from the product.
					if (product.SummaryInfo != null)
					{
						lineItem.ProductInformation.Manufacturer = product.SummaryInfo.Manufacturer;
						lineItem.ProductInformation.Name = product.SummaryInfo.Name;
						lineItem.ProductInformation.PartNumber = product.SummaryInfo.PartNumber;
						lineItem.ProductInformation.Type = product.SummaryInfo.Type.Name;
					}
					lineItem.Price = product.Price;
				}
				using (Purchasing purchasingManager = PurchasingFactory.GetInstance(base.ClientCredentials))
				using (dbSession = dbSession.Connect())
				{
					// The line returned by CreateLineItem replaces the local one and is what gets
					// sent back.
					lineItem = purchasingManager.CreateLineItem(dbSession, lineItem);
					result = base.JsonSuccessResult(new LineItemDTO(dbSession, lineItem));
				}
			}
			catch (Exception ex)
			{
				throw new JsonActionException(ex, PurchasingWebErrorCode.AddLineItem);
			}
			return result;
		}

		[AcceptVerbs(HttpVerbs.Post)]
		[Compress]
		public JsonResult HandleCostChanged(Guid guid, double? shippingCost, double? taxRate, double? priceAdjustment)
		{
			JsonResult result;
			try
			{
				ConnectedPurchaseOrder connectedPurchaseOrder = this.Service.GetConnectedPurchaseOrder(guid);
				PurchaseOrder purchaseOrder = connectedPurchaseOrder.Object;
				// Null inputs become 0 before recalculating, so clearing a field in the client
				// zeroes that cost.
				purchaseOrder.BillingInformation.ShippingCost = shippingCost ?? 0.0;
				purchaseOrder.BillingInformation.TaxRate = taxRate ?? 0.0;
				purchaseOrder.BillingInformation.PriceAdjustment = priceAdjustment ?? 0.0;
				using (Purchasing purchasingManager = PurchasingFactory.GetInstance(base.ClientCredentials))
				{
					purchasingManager.CalculateTotal(purchaseOrder);
				}
				double subTotal = purchaseOrder.BillingInformation.SubTotal.GetValueOrDefault();
				// These are passed back as nullable values, while subtotal, sales tax and total
				// fall back to 0.
				double? newShippingCost = purchaseOrder.BillingInformation.ShippingCost;
				double? newTaxRate = purchaseOrder.BillingInformation.TaxRate;
				double salesTax = purchaseOrder.BillingInformation.SalesTax.GetValueOrDefault();
				double? newPriceAdjustment = purchaseOrder.BillingInformation.PriceAdjustment;
				double total = purchaseOrder.BillingInformation.Total.GetValueOrDefault();
				result = base.JsonSuccessResult(new
				{
					SubTotal = subTotal,
					ShippingCost = newShippingCost,
					TaxRate = newTaxRate,
					SalesTax = salesTax,
					PriceAdjustment = newPriceAdjustment,
					Total = total
				});
			}
			catch (Exception ex)
			{
				throw new JsonActionException(ex, PurchasingWebErrorCode.HandleCostChanged);
			}
			return result;
		}

		/// <summary>
		/// A null amount is formatted as 0 in the system culture, e.g. 12.5 gives "$12.50" under
		/// en-US.
		/// </summary>
		private string FormatCurrency(double? amount)
		{
			return string.Format(base.GetSystemCulture(), "{0:C}", amount.GetValueOrDefault());
		}

		/// <summary>
		/// A null rate gives an empty string; otherwise three decimals are shown in the current
		/// culture, e.g. 7.5 gives "7.500".
		/// </summary>
		private string FormatTaxRate(double? taxRate)
		{
			string result = string.Empty;
			if (taxRate.HasValue)
			{
				result = string.Format("{0:0.000}", taxRate);
			}
			return result;
		}

		/// <summary>
		/// Renders the order's PDF, reads it into memory and adds it as a pending "PO.pdf"
		/// attachment keyed by the email Guid.
		/// </summary>
		private void GenerateAndAttachPurchaseOrderReport(int purchaseOrderId, Guid emailGuid)
		{
			ReportControllerService reportControllerService = new ReportControllerService(this);
			using (Stream stream = reportControllerService.CreateReport("PO_po.rpt", "PURCHASE.ID", ExportFormatType.PortableDocFormat, purchaseOrderId))
			{
				byte[] reportContent = TrackItController.ReadFromStream(stream);
				// A single timestamp is used so the created and modified times match, both
				// recorded under the current principal.
				DateTime now = DateTime.Now;
				base.AttachmentService.Add(BaseAttachmentType.PurchaseOrderAttachment, emailGuid, new AttachmentDTO(BaseAttachmentType.PurchaseOrderAttachment, "PO.pdf", reportContent.Length, base.ClientCredentials.PrincipalName, now, base.ClientCredentials.PrincipalName, now), reportContent);
			}
		}
	}
}
