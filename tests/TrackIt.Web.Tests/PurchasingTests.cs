/*
 * Drives the purchasing endpoints of a running web server through signed-in clients, checking
 * copying, opening with locks, number validation, deletion rules, line items with the totals they
 * recompute, and the printed and emailed order. The tests start from the seeded orders 401 and
 * 402, mostly by copying them, and later steps read the answers and locks that earlier steps left.
 * The line-item and email tests release their copy at the end, so that the lock does not meet
 * another test of the same collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;
using static TrackIt.Web.Tests.TrackItClient;

namespace TrackIt.Web.Tests
{
    /// <summary>
    /// Purchase orders over HTTP. The seed has orders 401 (one line of 4 x 149.50, shipping 20,
    /// tax 8%, adjustment -5) and 402 (its items received); tests work on copies of them.
    /// </summary>
    [Collection("web")]
    public class PurchasingTests
    {
        /// <summary>
        /// The shared server of the "web" collection. SignedIn() on it gives a client for the
        /// administrator, and SignedIn("tech") gives one for the named user.
        /// </summary>
        private readonly WebServerFixture _server;

        public PurchasingTests(WebServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void OrdersAreCopiedOpenedLockedValidatedUnlockedAndDeleted()
        {
            var admin = _server.SignedIn();
            // Makes two copies with their line items and one copy without. The copies' ids come
            // back in an Ids array, with one entry for each copy requested.
            var ids = Data(admin.PostJson("Purchasing/CopyPurchaseOrder", "id", "401", "numberOfCopies", "2", "copyLineItems", "true"))["Ids"].Select(i => (int)i).ToArray();
            int bare = (int)Data(admin.PostJson("Purchasing/CopyPurchaseOrder", "id", "401", "numberOfCopies", "1", "copyLineItems", "false"))["Ids"][0];
            Assert.Equal(2, ids.Length);

            // Opening locks the copy for the administrator. Its total follows the seeded line: 4 x
            // 149.50 = 598, and tax at 8% of 598 = 47.84, so 598 + 47.84 + 20 shipping - 5
            // adjustment = 660.84.
            var opened = Data(admin.PostJson("Purchasing/OpenPurchaseOrder", "id", ids[0].ToString()));
            Assert.True((bool)opened["WasLocked"]);
            Assert.Equal(660.84, (double)opened["Total"], 2);
            // The copy made without line items has a subtotal of 0.
            Assert.Equal(0.0, (double)Data(admin.PostJson("Purchasing/OpenPurchaseOrder", "id", bare.ToString()))["SubTotal"]);

            var tech = _server.SignedIn("tech");
            // While the administrator holds the lock, the tech's open does not take it, names the
            // holder and comes back read-only.
            var refused = Data(tech.PostJson("Purchasing/OpenPurchaseOrder", "id", ids[0].ToString()));
            Assert.False((bool)refused["WasLocked"]);
            Assert.Equal("Administrator", (string)refused["LockedBy"]);
            Assert.True((bool)refused["IsReadOnly"]);

            var number = (string)opened["Number"];
            // Id 0 stands for an order not yet saved, so the copy's number counts as taken.
            // Checked against the copy's own id, the same number is not a duplicate.
            Assert.True((bool)Data(admin.PostJson("Purchasing/ValidatePurchaseOrderNumber", "id", "0", "purchaseOrderNumber", number))["IsDuplicated"]);
            Assert.False((bool)Data(admin.PostJson("Purchasing/ValidatePurchaseOrderNumber", "id", ids[0].ToString(), "purchaseOrderNumber", number))["IsDuplicated"]);

            // Once the administrator lets go by the lock's guid, the tech's open does take the
            // lock. The tech keeps it for the rest of the test.
            Assert.True((bool)admin.PostJson("Purchasing/UnlockPurchaseOrder", "guid", (string)opened["Guid"])["success"]);
            Assert.True((bool)Data(tech.PostJson("Purchasing/OpenPurchaseOrder", "id", ids[0].ToString()))["WasLocked"]);

            // The ids parameter is repeated once per order. Only ids[0], which the tech now holds,
            // comes back under InvalidStatus. The preview note then fails for ids[1], which is
            // gone, and still succeeds for ids[0].
            var outcome = Data(admin.PostJson("Purchasing/DeletePurchaseOrders", "ids", ids[0].ToString(), "ids", ids[1].ToString(), "ids", bare.ToString()));
            Assert.Equal(new[] { ids[0] }, outcome["InvalidStatus"].Select(i => (int)i));
            Assert.False((bool)admin.PostJson("Purchasing/GetPurchaseOrderPreviewNote", "id", ids[1].ToString())["success"]);
            Assert.True((bool)admin.PostJson("Purchasing/GetPurchaseOrderPreviewNote", "id", ids[0].ToString())["success"]);
        }

        [Fact]
        public void DeleteKeepsOrdersWithReceivedItemsAndNeedsTheDeleteRight()
        {
            var tech = _server.SignedIn("tech");
            var held = Data(tech.PostJson("Purchasing/OpenPurchaseOrder", "id", "402"));
            // If the tech's open took the lock, it is released at once, so that only the missing
            // right is in the way of the delete that follows.
            if ((bool)held["WasLocked"])
            {
                tech.PostJson("Purchasing/UnlockPurchaseOrder", "guid", (string)held["Guid"]);
            }
            // The tech lacks the delete right. This is reported as error code Web.Purchasing.009,
            // not in a per-order list.
            var refused = tech.PostJson("Purchasing/DeletePurchaseOrders", "ids", "402");
            Assert.Equal("Web.Purchasing.009", (string)refused["errorCode"]);
            Assert.Contains("not authorized", (string)refused["errorMessage"]);

            // The administrator may delete, but 402 has received items, so it is listed under
            // HasReceivedItems and not under InvalidStatus.
            var outcome = Data(_server.SignedIn().PostJson("Purchasing/DeletePurchaseOrders", "ids", "402"));
            Assert.Equal(new[] { 402 }, outcome["HasReceivedItems"].Select(i => (int)i));
            Assert.Empty(outcome["InvalidStatus"]);
        }

        [Fact]
        public void LineItemsAreAddedSavedReadBackAndDeletedWithTheTotalsFollowing()
        {
            var admin = _server.SignedIn();
            // A fresh copy of 401 with its line. Opening it gives the guid that every later call
            // on the open order uses.
            var id = (string)Data(admin.PostJson("Purchasing/CopyPurchaseOrder", "id", "401", "numberOfCopies", "1", "copyLineItems", "true"))["Ids"][0];
            var guid = (string)Data(admin.PostJson("Purchasing/OpenPurchaseOrder", "id", id))["Guid"];

            // Product 402 comes in with its catalogue name and price, a quantity of 1, and
            // HasTitle set.
            var added = Data(admin.PostJson("Purchasing/AddPurchaseOrderLineItem", "guid", guid, "productId", "402"));
            Assert.Equal("Office Suite", (string)added["ProductName"]);
            Assert.Equal(89.99, (double)added["Price"]);
            Assert.Equal(1, (int)added["Quantity"]);
            Assert.True((bool)added["HasTitle"]);
            var lineId = (string)added["Id"];

            // Saving the line as 2 x 100 gives it a total of 200. The subtotal becomes 598 + 200 =
            // 798, tax at 8% = 63.84, and the total is 798 + 63.84 + 20 - 5 = 876.84.
            var totals = Data(admin.PostJson("Purchasing/SavePurchaseOrderLineItem", "guid", guid,
                "lineItem", "{\"Id\":" + lineId + ",\"PartNumber\":\"CS-OFF-25\",\"Quantity\":2,\"Price\":100,\"ShouldCreateSoftwareLicenses\":true,\"LicenseCount\":2}"));
            Assert.Equal(798.0, (double)totals["SubTotal"], 2);
            Assert.Equal(63.84, (double)totals["SalesTax"], 2);
            Assert.Equal(876.84, (double)totals["Total"], 2);

            var read = Data(admin.PostJson("Purchasing/OpenLineItem", "guid", guid, "id", lineId));
            Assert.Equal("CS-OFF-25", (string)read["PartNumber"]);
            Assert.Equal(200.0, (double)read["Total"]);

            // Shipping changes to 10 and the rate to 5%, and the empty adjustment is read as 0.
            // Tax at 5% of 798 = 39.9, so the total is 798 + 39.9 + 10 = 847.9.
            totals = Data(admin.PostJson("Purchasing/HandleCostChanged", "guid", guid, "shippingCost", "10", "taxRate", "5", "priceAdjustment", ""));
            Assert.Equal(0.0, (double)totals["PriceAdjustment"]);
            Assert.Equal(39.9, (double)totals["SalesTax"], 2);
            Assert.Equal(847.9, (double)totals["Total"], 2);

            // After the line is deleted it can no longer be opened, and the subtotal falls back to
            // 598. Tax is then 29.9 and the total 598 + 29.9 + 10 = 637.9.
            Assert.True((bool)admin.PostJson("Purchasing/DeleteLineItem", "guid", guid, "id", lineId)["success"]);
            Assert.False((bool)admin.PostJson("Purchasing/OpenLineItem", "guid", guid, "id", lineId)["success"]);
            Assert.Equal(637.9, (double)Data(admin.PostJson("Purchasing/HandleCostChanged", "guid", guid, "shippingCost", "10", "taxRate", "5", "priceAdjustment", ""))["Total"], 2);
            admin.PostJson("Purchasing/UnlockPurchaseOrder", "guid", guid);
        }

        [Fact]
        public void PreviewPrintAndEmailsCarryTheOrderAsPdf()
        {
            var admin = _server.SignedIn();
            // Seeded order 402 carries this preview note.
            Assert.Equal("Licences for the finance team.", (string)Data(admin.PostJson("Purchasing/GetPurchaseOrderPreviewNote", "id", "402"))["Note"]);

            // The ids are sent as a URL-escaped JSON array. The page embeds the PDF as base64
            // after "base64,", which is decoded up to the next quote; the PDF holds the selection
            // formula with both ids.
            var page = admin.GetText("Purchasing/PrintPurchaseOrder?ids=" + Uri.EscapeDataString("[401,402]"));
            var pdf = Encoding.ASCII.GetString(Convert.FromBase64String(page.Split(new[] { "base64," }, StringSplitOptions.None)[1].Split('"')[0]));
            Assert.Contains("{PURCHASE.ID} in [401, 402]", pdf);
            // An ids value that is not an array gives an error page instead.
            Assert.Contains("class=\"error\"", admin.GetText("Purchasing/PrintPurchaseOrder?ids=bad"));

            // A copy of 402 with its lines, opened so that the emails can be built from its guid.
            var id = (string)Data(admin.PostJson("Purchasing/CopyPurchaseOrder", "id", "402", "numberOfCopies", "1", "copyLineItems", "true"))["Ids"][0];
            var order = Data(admin.PostJson("Purchasing/OpenPurchaseOrder", "id", id));
            var guid = (string)order["Guid"];

            // The sender is the signed-in administrator's address and the recipient is found from
            // the requestor's full name. The subject starts with the order's number.
            var requestor = Data(admin.PostJson("Purchasing/NewRequestorEmail", "id", id, "requestorFullName", "Pat Requestor", "guid", guid));
            Assert.Equal("admin@helpdesk.test", (string)requestor["FromAddress"]);
            Assert.Equal("pat.requestor@helpdesk.test", (string)requestor["ToAddress"]);
            Assert.Equal("Purchase order " + order["Number"] + ": Office suite licences", (string)requestor["Subject"]);

            var vendor = Data(admin.PostJson("Purchasing/NewVendorEmail", "id", id, "vendorName", "Contoso Software", "guid", guid));
            Assert.Equal("sales@contoso-software.test", (string)vendor["ToAddress"]);
            // Mail the server sends is written as .eml files under App_Data/Mail. The files
            // present before sending are listed so that the new one can be picked out.
            var mail = Path.Combine(_server.WebRoot, "App_Data", "Mail");
            var before = Directory.Exists(mail) ? Directory.GetFiles(mail, "*.eml") : new string[0];
            Data(admin.PostJson("Application/SendEmail", "emailDTO", vendor.ToString(Newtonsoft.Json.Formatting.None)));
            // Single fails unless exactly one new file appeared, so sending the vendor email must
            // produce one message file. That file must name the recipient and the PO.pdf
            // attachment.
            var sent = File.ReadAllText(Directory.GetFiles(mail, "*.eml").Except(before).Single());
            Assert.Contains((string)vendor["ToAddress"], sent);
            Assert.Contains("PO.pdf", sent);
            // A vendor with no known address gives an empty recipient, not an error.
            Assert.Equal("", (string)Data(admin.PostJson("Purchasing/NewVendorEmail", "id", id, "vendorName", "Nobody", "guid", guid))["ToAddress"]);
            admin.PostJson("Purchasing/UnlockPurchaseOrder", "guid", guid);
        }
    }
}
