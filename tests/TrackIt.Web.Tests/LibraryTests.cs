/*
 * Exercises the library item endpoints of the running web server and checks their JSON answers and
 * PDF report pages. NewSaved makes and saves an item under a fresh guid from NewLibraryItem. Save
 * posts only the guid, name and user of an item already open, which the check-out tests use to
 * store the state set by CheckOutLibraryItem. The guid names an item's open, locked session; tests
 * release it with UnlockLibraryItem and reopen by id to get a new guid. A second client signed in
 * as the technician brings out the permission and lock refusals.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TrackIt.Web.Tests
{
    /// <summary>
    /// Library items: their lifecycle, check-out and check-in, preview and printed reports.
    /// </summary>
    [Collection("web")]
    public class LibraryTests
    {
        /// <summary>
        /// Supplies the signed-in clients for every test in this class.
        /// </summary>
        private readonly WebServerFixture _server;

        public LibraryTests(WebServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Makes and saves an item; gives its connection guid and the saved item.
        /// </summary>
        private static JToken NewSaved(TrackItClient client, string name, string user = "", string comments = "", JObject fields = null)
        {
            // The guid from NewLibraryItem ties the save below to this new item's session.
            var guid = (string)client.GetJson("Library/NewLibraryItem")["data"]["Guid"];
            // SerialNumber is derived from the name, so Projector is saved with SN-Projector.
            var dto = new JObject { ["Guid"] = guid, ["Name"] = name, ["SerialNumber"] = "SN-" + name, ["UserFullName"] = user, ["Comments"] = comments };
            // Fields, when given, are merged over these defaults, as the Screen item's location
            // and department show.
            dto.Merge(fields);
            var saved = client.PostJson("Library/SaveLibraryItem", "libraryItemDTO", dto.ToString());
            // Fails the test with the whole answer as its message when the save is refused.
            Assert.True((bool)saved["success"], saved.ToString());
            return saved["data"]["LibraryItemDTO"];
        }

        private static JToken Save(TrackItClient client, JToken item, string user)
        {
            // Only guid, name and user are sent; the saved status still reads Checked Out, so the
            // session keeps what CheckOutLibraryItem set.
            var dto = new JObject { ["Guid"] = item["Guid"], ["Name"] = item["Name"], ["UserFullName"] = user };
            return client.PostJson("Library/SaveLibraryItem", "libraryItemDTO", dto.ToString())["data"]["LibraryItemDTO"];
        }

        [Fact]
        public void LibraryItemIsSavedOpenedLockedAgainstOthersChangedAndDeleted()
        {
            var admin = _server.SignedIn();
            // Choosing a user fills in department and phone number from that user's record.
            var item = NewSaved(admin, "Projector", "Alice Archer");
            int id = (int)item["Id"];
            Assert.True(id > 0);
            Assert.Equal("Accounting", (string)item["Department"]);
            Assert.Equal("555-0101", (string)item["PhoneNumber"]);

            var tech = _server.SignedIn("tech");
            // The technician's open is read-only and names the administrator as holder; its unlock
            // releases only the technician's own session.
            var seen = tech.GetJson("Library/OpenLibraryItem?id=" + id)["data"];
            Assert.Equal("Projector", (string)seen["Name"]);
            Assert.False((bool)seen["WasLocked"]);
            Assert.Equal("Administrator", (string)seen["LockedBy"]);
            Assert.True((bool)seen["IsReadOnly"]);
            tech.GetJson("Library/UnlockLibraryItem?guid=" + seen["Guid"]);

            string guid = (string)item["Guid"];
            // Releasing the save session lets the reopen take the lock again, under a new guid
            // used for the changes below.
            Assert.True((bool)admin.GetJson("Library/UnlockLibraryItem?guid=" + guid)["success"]);
            var opened = admin.GetJson("Library/OpenLibraryItem?id=" + id)["data"];
            Assert.True((bool)opened["WasLocked"]);
            guid = (string)opened["Guid"];

            // Department and number follow each other as for assets: Sales brings 200, and 300
            // brings Shipping.
            var department = admin.PostJson("Library/HandleLibraryItemDepartmentChanged", "guid", guid, "department", "Sales")["data"];
            Assert.Equal("200", (string)department["DepartmentNumber"]);
            var number = admin.PostJson("Library/HandleLibraryItemDepartmentNumberChanged", "guid", guid, "departmentNumber", "300")["data"];
            Assert.Equal("Shipping", (string)number["Department"]);
            // The time sent as a JSON string is read back and compared in local time.
            var date = admin.PostJson("Library/HandleLibraryItemCheckOutDateChanged", "guid", guid, "checkOutDate", "\"2026-12-01T10:00:00\"")["data"];
            Assert.Equal(new DateTime(2026, 12, 1, 10, 0, 0), ((DateTime)date["CheckOutDate"]).ToLocalTime());
            var user = admin.GetJson("Library/HandleLibraryItemUserChanged?guid=" + guid + "&userFullName=Bob%20Baker")["data"];
            Assert.Equal("Branch North", (string)user["Location"]);
            // An unknown user name clears the phone number instead of failing.
            Assert.Equal(JTokenType.Null, admin.GetJson("Library/HandleLibraryItemUserChanged?guid=" + guid + "&userFullName=Nobody")["data"]["PhoneNumber"].Type);
            admin.GetJson("Library/UnlockLibraryItem?guid=" + guid);

            var other = NewSaved(admin, "Screen", fields: new JObject { ["Location"] = "Head Office", ["Department"] = "Sales" });
            admin.GetJson("Library/UnlockLibraryItem?guid=" + other["Guid"]);
            var reopened = admin.GetJson("Library/OpenLibraryItem?id=" + other["Id"])["data"];
            Assert.Equal("Head Office/Sales", reopened["Location"] + "/" + reopened["Department"]);
            admin.GetJson("Library/UnlockLibraryItem?guid=" + reopened["Guid"]);
            // Ids go as repeated query values; both unlocked items are deleted, and 999999 is
            // listed as not found.
            var deleted = admin.GetJson("Library/DeleteLibraryItems?ids=" + id + "&ids=" + other["Id"] + "&ids=999999")["data"];
            Assert.Equal(new[] { id, (int)other["Id"] }, deleted["DeletedResourceAllocationsIds"].Select(i => (int)i));
            Assert.Equal(new[] { 999999 }, deleted["NotFoundResourceAllocationsIds"].Select(i => (int)i));
            Assert.False((bool)admin.GetJson("Library/OpenLibraryItem?id=" + id)["success"]);
        }

        [Fact]
        public void CheckOutLendsToTheUserAndCheckInReturnsAndClearsIt()
        {
            var admin = _server.SignedIn();
            var item = NewSaved(admin, "Laptop", "Bob Baker");
            string guid = (string)item["Guid"];

            // Check-out gives Status 1, shown as Checked Out, and sets a check-out date.
            var outcome = admin.GetJson("Library/CheckOutLibraryItem?guid=" + guid)["data"];
            Assert.Equal(1, (int)outcome["Status"]);
            Assert.Equal("Checked Out", (string)outcome["StatusText"]);
            Assert.NotEqual(JTokenType.Null, outcome["CheckOutDate"].Type);
            // Saving afterwards keeps the checked-out status and the borrower.
            var saved = Save(admin, item, "Bob Baker");
            Assert.Equal("Checked Out", (string)saved["StatusText"]);
            Assert.Equal("Bob Baker", (string)saved["UserFullName"]);

            // Check-in makes the item Available and clears user and department; a second check-in
            // fails because it is no longer checked out.
            var back = admin.GetJson("Library/CheckInLibraryItem?guid=" + guid)["data"];
            Assert.Equal("Available", (string)back["StatusText"]);
            Assert.Equal(JTokenType.Null, back["UserFullName"].Type);
            Assert.Equal(JTokenType.Null, back["Department"].Type);

            var again = admin.GetJson("Library/CheckInLibraryItem?guid=" + guid);
            Assert.False((bool)again["success"]);
            Assert.Contains("is not checked out", (string)again["errorMessage"]);
            admin.GetJson("Library/UnlockLibraryItem?guid=" + guid);
        }

        [Fact]
        public void CheckInOfSeveralItemsGroupsThemByOutcome()
        {
            var admin = _server.SignedIn();
            var ids = new int[2];
            // Two items are checked out, saved and released, so the batch check-in can lock them.
            for (int i = 0; i < 2; i++)
            {
                var item = NewSaved(admin, "Camera" + i, "Alice Archer");
                admin.GetJson("Library/CheckOutLibraryItem?guid=" + item["Guid"]);
                Save(admin, item, "Alice Archer");
                admin.GetJson("Library/UnlockLibraryItem?guid=" + item["Guid"]);
                ids[i] = (int)item["Id"];
            }
            // A never checked out item, an item held open by the technician and an unknown id fill
            // the other outcome groups.
            var onShelf = NewSaved(admin, "Tripod");
            admin.GetJson("Library/UnlockLibraryItem?guid=" + onShelf["Guid"]);
            var heldByOther = NewSaved(admin, "Tablet", "Alice Archer");
            admin.GetJson("Library/CheckOutLibraryItem?guid=" + heldByOther["Guid"]);
            Save(admin, heldByOther, "Alice Archer");
            admin.GetJson("Library/UnlockLibraryItem?guid=" + heldByOther["Guid"]);
            var tech = _server.SignedIn("tech");
            tech.GetJson("Library/OpenLibraryItem?id=" + heldByOther["Id"]);

            // Each id lands in one group by its state: checked in, wrong status, locked by
            // another, or not found.
            var result = admin.GetJson(string.Format("Library/CheckInLibraryItems?ids={0}&ids={1}&ids={2}&ids={3}&ids=999998",
                ids[0], ids[1], onShelf["Id"], heldByOther["Id"]))["data"];
            Assert.Equal(ids, result["CheckedInItems"].Select(i => (int)i));
            Assert.Equal(new[] { (int)onShelf["Id"] }, result["StatusNotValidForCheckInItems"].Select(i => (int)i));
            Assert.Equal(new[] { (int)heldByOther["Id"] }, result["NotLockedItems"].Select(i => (int)i));
            Assert.Equal(new[] { 999998 }, result["NotFoundItems"].Select(i => (int)i));

            // The reopen takes the lock again, so the batch check-in left none behind.
            var reopened = admin.GetJson("Library/OpenLibraryItem?id=" + ids[0])["data"];
            Assert.Equal("Available", (string)reopened["StatusText"]);
            Assert.True((bool)reopened["WasLocked"]);
            admin.GetJson("Library/UnlockLibraryItem?guid=" + reopened["Guid"]);
        }

        [Fact]
        public void CheckedOutItemIsNeitherCheckedOutAgainNorDeleted()
        {
            var admin = _server.SignedIn();
            var item = NewSaved(admin, "Microphone", "Bob Baker");
            string guid = (string)item["Guid"];
            // A second check-out of the same item fails as not available.
            admin.GetJson("Library/CheckOutLibraryItem?guid=" + guid);
            var twice = admin.GetJson("Library/CheckOutLibraryItem?guid=" + guid);
            Assert.False((bool)twice["success"]);
            Assert.Contains("is not available", (string)twice["errorMessage"]);
            Save(admin, item, "Bob Baker");
            admin.GetJson("Library/UnlockLibraryItem?guid=" + guid);

            // The technician's delete is refused for permission; the administrator's is refused
            // because the item is checked out.
            var denied = _server.SignedIn("tech").GetJson("Library/DeleteLibraryItems?ids=" + item["Id"])["data"];
            Assert.Equal(new[] { (int)item["Id"] }, denied["PermissionDeniedResourceAllocationsIds"].Select(i => (int)i));
            var kept = admin.GetJson("Library/DeleteLibraryItems?ids=" + item["Id"])["data"];
            Assert.Equal(new[] { (int)item["Id"] }, kept["NotDeletedResourceAllocationsByStatusIds"].Select(i => (int)i));
        }

        [Fact]
        public void PreviewShortensCommentsAndReportsEmbedAPdfOfTheChosenItems()
        {
            var admin = _server.SignedIn();
            // 150 repetitions of a five-character word give 750 characters; the preview cuts them
            // to at most 503, ending on a whole word and three dots.
            var item = NewSaved(admin, "Speaker", "Bob Baker", string.Concat(Enumerable.Repeat("word ", 150)));
            var comments = (string)admin.GetJson("Library/GetLibraryItemPreviewComments?id=" + item["Id"])["data"]["Comments"];
            Assert.True(comments.Length <= 503);
            Assert.EndsWith("word...", comments);
            // A check-out and check-in give the item a history to report.
            admin.GetJson("Library/CheckOutLibraryItem?guid=" + item["Guid"]);
            Save(admin, item, "Bob Baker");
            admin.GetJson("Library/CheckInLibraryItem?guid=" + item["Guid"]);
            admin.GetJson("Library/UnlockLibraryItem?guid=" + item["Guid"]);

            var ids = "[" + item["Id"] + "]";
            foreach (var report in new[] { "PrintLibraryItemStatus", "PrintLibraryItemHistory" })
            {
                var page = admin.Post("Library/" + report, "ids", ids).Content.ReadAsStringAsync().Result;
                // The page embeds the PDF as base64 after base64, in the answer; it is decoded as
                // ASCII so its text can be searched for the id list.
                var pdf = Encoding.ASCII.GetString(Convert.FromBase64String(Regex.Match(page, "base64,([^\"]*)").Groups[1].Value));
                Assert.Contains("in [" + item["Id"] + "]", pdf);
            }
            // The technician may not print the history report.
            Assert.Contains("not authorized", _server.SignedIn("tech").Post("Library/PrintLibraryItemHistory", "ids", ids).Content.ReadAsStringAsync().Result);
        }
    }
}
