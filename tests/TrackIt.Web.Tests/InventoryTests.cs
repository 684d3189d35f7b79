/*
 * Drives the inventory endpoints of a running web server through signed-in clients and checks
 * their JSON, text and binary answers. Each test signs in as the administrator, and where
 * permissions or locks matter also as the technician. Calls are chained so that state one request
 * leaves behind is read back by the next: a saved asset, a lock held under a Guid, a temporary
 * graphic, or an unsaved tracked item. NewSavedAsset and UniqueIdentifier give a test its own
 * fresh laptop asset. Seeded records such as asset 1, installed programs and files, and audit
 * queue entries are shared by the tests that use them.
 */
using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;
using static TrackIt.Web.Tests.TrackItClient;

namespace TrackIt.Web.Tests
{
    /// <summary>
    /// The inventory jobs, through the program's HTTP answers. Seeded: asset 1 (an audited
    /// desktop of Alice Archer) and asset 2 (a printer); users 1 Alice Archer (Head Office,
    /// Accounting, 100) and 2 Bob Baker (Branch North, Sales, 200).
    /// </summary>
    [Collection("web")]
    public class InventoryTests
    {
        /// <summary>
        /// Asset type used by NewSavedAsset for every asset it makes; the first test shows such an
        /// asset opening with the type name Computer/Laptop.
        /// </summary>
        private const int LaptopTypeId = 6;

        /// <summary>
        /// Supplies the signed-in clients and the base address for every test in this class.
        /// </summary>
        private readonly WebServerFixture _server;

        /// <summary>
        /// xUnit hands the web collection's shared fixture to this constructor, so the server and
        /// its data are the same across the tests of the collection.
        /// </summary>
        public InventoryTests(WebServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void AnAssetIsMadeSavedAndOpenedWhileAnotherTechnicianIsToldWhoHoldsIt()
        {
            // SignedIn with no name gives the administrator, as the LockedBy of Administrator
            // below shows; the named login gives the technician.
            var admin = _server.SignedIn();
            var identifier = UniqueIdentifier("LT");
            // The save leaves the new asset open and locked by the administrator, which WasLocked
            // true reports.
            var saved = NewSavedAsset(admin, identifier, a => { a["Location"] = "Warehouse"; a["UserId"] = 2; a["Description"] = "Loaner"; });
            int id = (int)saved["Id"];
            Assert.True(id > 0);
            Assert.True((bool)saved["WasLocked"]);

            var tech = _server.SignedIn("tech");
            // The technician's open returns the fields for reading but not the lock: WasLocked is
            // false and LockedBy names the holder.
            var seen = Data(tech.GetJson("Inventory/OpenAsset/" + id));
            Assert.Equal(identifier, (string)seen["Identifier"]);
            Assert.Equal("Warehouse", (string)seen["Location"]);
            Assert.Equal(2, (int)seen["UserId"]);
            Assert.Equal("Computer/Laptop", (string)seen["TypeName"]);
            Assert.False((bool)seen["WasLocked"]);
            Assert.Equal("Administrator", (string)seen["LockedBy"]);

            // Releasing needs both the id and the Guid of the session that opened the asset; after
            // it, the technician's second open takes the lock.
            Data(admin.GetJson("Inventory/UnlockAsset?id=" + id + "&guid=" + saved["Guid"]));
            var second = Data(tech.GetJson("Inventory/OpenAsset/" + id));
            Assert.True((bool)second["WasLocked"]);
            // The administrator's reopen is now read-only, so its save must be refused with the
            // holder's name, and the stored description must stay Loaner.
            var reopened = (JObject)Data(admin.GetJson("Inventory/OpenAsset/" + id));
            Assert.Equal("Terry Tech", (string)reopened["LockedBy"]);
            reopened["Description"] = "Changed while held";
            Assert.EndsWith("is locked by Terry Tech.", (string)admin.PostJson("Inventory/SaveAsset", "asset", reopened.ToString())["errorMessage"]);
            Assert.Equal("Loaner", (string)Data(admin.GetJson("Inventory/GetAssetPreviewNote/" + id))["description"]);
            // The technician holds the lock but lacks the right to save, so this save is refused
            // for authorization rather than for locking.
            Assert.EndsWith("not authorized to perform this operation.", (string)tech.PostJson("Inventory/SaveAsset", "asset", second.ToString())["errorMessage"]);
            // Releases the technician's lock so the asset ends the test unheld.
            Data(tech.GetJson("Inventory/UnlockAsset?id=" + id + "&guid=" + second["Guid"]));
        }

        [Fact]
        public void DepartmentAndNumberFollowEachOtherAndTheAssetFollowsItsNewUser()
        {
            var admin = _server.SignedIn();
            // The empty fill keeps the default fields; the Guid names the open session that the
            // Handle calls below change.
            var asset = NewSavedAsset(admin, UniqueIdentifier("DP"), a => { });
            var guid = (string)asset["Guid"];

            // Choosing a department fills in its number from the seeded list: Sales gives 200, the
            // number of seeded user 2.
            var department = Data(admin.GetJson("Inventory/HandleDepartmentChanged?department=&departmentNumber=&newDepartment=Sales&guid=" + guid));
            Assert.Equal("Sales", (string)department["Department"]);
            Assert.Equal("200", (string)department["DepartmentNumber"]);

            // The number change works the other way: 300 brings back the department Shipping,
            // replacing the Sales still sent in the request.
            var number = Data(admin.GetJson("Inventory/HandleDepartmentNumberChanged?department=Sales&departmentNumber=200&newDepartmentNumber=300&guid=" + guid));
            Assert.Equal("Shipping", (string)number["Department"]);
            Assert.Equal("300", (string)number["DepartmentNumber"]);

            // Location is set to Warehouse first, so the user change can be seen to replace it
            // with the chosen user's location and department.
            Data(admin.GetJson("Inventory/HandleLocationChanged?newLocation=Warehouse&guid=" + guid));
            var user = Data(admin.GetJson("Inventory/HandleUserChanged?newUserId=1&newUserName=Alice&guid=" + guid));
            Assert.Equal(1, (int)user["UserId"]);
            Assert.Equal("Head Office", (string)user["Location"]);
            Assert.Equal("Accounting", (string)user["Department"]);
            // The object posted here is the one returned by the first save, with UserId cleared;
            // reopening shows the null user was stored.
            asset["UserId"] = null;
            Data(admin.PostJson("Inventory/SaveAsset", "asset", asset.ToString()));
            Assert.Equal(JTokenType.Null, Data(admin.GetJson("Inventory/OpenAsset/" + asset["Id"]))["UserId"].Type);

            // An id with no user makes the call fail, and the message quotes the given user name
            // rather than the id.
            var unknown = admin.GetJson("Inventory/HandleUserChanged?newUserId=999&newUserName=Nobody&guid=" + guid);
            Assert.False((bool)unknown["success"]);
            Assert.StartsWith("Error updating User to Nobody.", (string)unknown["errorMessage"]);
        }

        [Fact]
        public void CopiesAreStoredAndAssetsAreDeletedOrRetiredUnlessHeldByAnother()
        {
            var admin = _server.SignedIn();
            // Department Sales is set so the copies can be shown to inherit it.
            var asset = NewSavedAsset(admin, UniqueIdentifier("CP"), a => { a["Department"] = "Sales"; });
            int id = (int)asset["Id"];
            // Released before copying, since a copy needs the lock on its source, as the refused
            // copy further down shows.
            Data(admin.GetJson("Inventory/UnlockAsset?id=" + id + "&guid=" + asset["Guid"]));

            // Two copies with their items; a null message means nothing was refused.
            var copies = Data(admin.GetJson("Inventory/CopyAsset?id=" + id + "&numberOfCopies=2&copyItems=true"));
            var copyIds = copies["copyIds"].Select(t => (int)t).ToArray();
            Assert.Equal(2, copyIds.Length);
            Assert.Equal(JTokenType.Null, copies["message"].Type);
            Assert.Equal("Sales", (string)Data(admin.GetJson("Inventory/OpenAsset/" + copyIds[0]))["Department"]);

            var tech = _server.SignedIn("tech");
            // Copy, delete and retire are each refused to the technician for permission.
            foreach (var refusedToTech in new[] { tech.GetJson("Inventory/CopyAsset?id=" + id + "&numberOfCopies=1&copyItems=false"),
                tech.PostJson("Inventory/DeleteAssets", "assetIds", "[" + copyIds[0] + "]"), tech.PostJson("Inventory/RetireAssets", "assetIds", "[" + copyIds[0] + "]", "retireDateTime", "\"2026-12-01T10:00:00\"") })
            {
                Assert.EndsWith("not authorized to perform this operation.", (string)refusedToTech["errorMessage"]);
            }
            // The technician now holds the second copy, which blocks the administrator from
            // copying it and, below, from deleting it.
            var held = Data(tech.GetJson("Inventory/OpenAsset/" + copyIds[1]));
            Assert.True((bool)held["WasLocked"]);
            var refused = Data(admin.GetJson("Inventory/CopyAsset?id=" + copyIds[1] + "&numberOfCopies=1&copyItems=false"));
            Assert.Equal("Unable to lock asset.  Copy aborted.", (string)refused["message"]);

            // Delete sorts its ids by outcome whatever order they come in: the free copy is
            // deleted, the held copy is listed as locked, and 999999 as not found.
            var deleted = Data(admin.PostJson("Inventory/DeleteAssets", "assetIds", "[" + copyIds[1] + "," + copyIds[0] + ",999999]", "transferItemsToUnassignedEquipment", "true"));
            Assert.Equal(new[] { copyIds[0] }, deleted["DeletedIds"].Select(t => (int)t));
            Assert.Equal(new[] { copyIds[1] }, deleted["LockedIds"].Select(t => (int)t));
            Assert.Equal(new[] { 999999 }, deleted["NotFoundIds"].Select(t => (int)t));
            // The deleted copy has no preview note left, so the call fails.
            Assert.False((bool)admin.GetJson("Inventory/GetAssetPreviewNote/" + copyIds[0])["success"]);

            // Retire takes the time as a JSON string; retiring the same asset again lists it as
            // already retired instead of failing.
            var retired = Data(admin.PostJson("Inventory/RetireAssets", "assetIds", "[" + id + "]", "retireDateTime", "\"2026-12-01T10:00:00\""));
            Assert.Equal(new[] { id }, retired["RetiredIds"].Select(t => (int)t));
            var again = Data(admin.PostJson("Inventory/RetireAssets", "assetIds", "[" + id + "]", "retireDateTime", "\"2026-12-02T10:00:00\""));
            Assert.Equal(new[] { id }, again["AlreadyRetiredIds"].Select(t => (int)t));
            var reopened = Data(admin.GetJson("Inventory/OpenAsset/" + id));
            // A retired asset opens with State 1 and can no longer be copied.
            Assert.Equal(1, (int)reopened["State"]);
            Assert.Equal("This asset cannot be copied.", (string)Data(admin.GetJson("Inventory/CopyAsset?id=" + id + "&numberOfCopies=1&copyItems=false"))["message"]);
        }

        [Fact]
        public void AssetViewsShowPropertiesPreviewAuditTrailPrintAndMail()
        {
            var admin = _server.SignedIn();
            var identifier = UniqueIdentifier("VW");
            // The description carries markup so the preview note can be shown to return it
            // unchanged.
            var asset = NewSavedAsset(admin, identifier, a => { a["UserId"] = 1; a["Description"] = "Desk <b>3</b>"; });
            int id = (int)asset["Id"];

            var properties = Data(admin.GetJson("Inventory/GetAssetProperties/" + id));
            // Properties come as name and value pairs; a new laptop counts 0 software entries and
            // lists no network entry.
            var values = properties["Properties"].ToDictionary(p => (string)p["Name"], p => (string)p["Value"]);
            Assert.Equal(identifier, values["identifier"]);
            Assert.Equal("Alice Archer", values["user"]);
            Assert.Equal("0", values["software"]);
            Assert.False(values.ContainsKey("network"));
            // The user's email comes with the properties and is turned into a mailto link below.
            Assert.Equal("alice@helpdesk.test", (string)properties["UserEmail"]);

            Assert.Contains(identifier, admin.GetText("Inventory/GetAssetPreview/" + id + "?isComputer=true"));
            Assert.Equal("Desk <b>3</b>", (string)Data(admin.GetJson("Inventory/GetAssetPreviewNote/" + id))["description"]);
            Assert.Equal("mailto:alice@helpdesk.test", (string)Data(admin.GetJson("Inventory/BuildAssetUserEmailMessage?assetId=" + id))["mailToURL"]);
            // The ids go as a URL-encoded JSON array, and the answer text names the PDF content
            // type.
            Assert.Contains("application/pdf", admin.GetText("Inventory/PrintAsset?ids=%5B" + id + "%5D"));

            // A second save adds a trail entry holding only the changed field, credited to the
            // administrator, after the first entry that lists the initial values.
            asset["Location"] = "Warehouse";
            Data(admin.PostJson("Inventory/SaveAsset", "asset", asset.ToString()));
            var trail = Data(admin.GetJson("Inventory/GetAssetAuditTrail/" + id));
            Assert.Equal(2, trail.Count());
            Assert.Contains("Asset identifier set to \"" + identifier + "\"", trail[0]["data"].Select(d => (string)d["First"]));
            Assert.Equal("Administrator", (string)trail[1]["committer"]);
            Assert.Equal(new[] { "Location set to \"Warehouse\"" }, trail[1]["data"].Select(d => (string)d["First"]));

            // An unknown asset gives error code Web.Inventory.006 instead of data.
            var missing = admin.GetJson("Inventory/GetAssetPreviewNote/999999");
            Assert.Equal("Web.Inventory.006", (string)missing["errorCode"]);
            Data(admin.GetJson("Inventory/OpenAsset/" + id));
            // The preview of this never audited asset shows an empty last audit cell.
            Assert.Contains("<th>Last audit</th><td></td>", admin.GetText("Inventory/GetAssetPreview/" + id + "?isComputer=true"));
        }

        [Fact]
        public void AssetTypeTreesAndImagesAndAnAssetGraphicKeptThroughSave()
        {
            var admin = _server.SignedIn();
            // Root asset types, each with its children under childs; a type with children is not a
            // leaf, and a child without them is.
            var roots = Data(admin.GetJson("Inventory/GetAllAssetTypesTree"));
            var computer = roots.Single(t => (string)t["text"] == "Computer");
            Assert.Equal(new[] { "Desktop", "Laptop", "Server" }, computer["childs"].Select(t => (string)t["text"]));
            Assert.True(!(bool)computer["leaf"] && (bool)computer["hasChildren"]);
            Assert.True((bool)computer["childs"][0]["leaf"] && !(bool)computer["childs"][0]["hasChildren"]);
            // A type with an image points to GetAssetTypeImage by its id; Other has none and gets
            // the blank tree image.
            Assert.EndsWith("/Inventory/GetAssetTypeImage/2", (string)computer["icon"]);
            Assert.EndsWith("tree/s.gif", (string)roots.Single(t => (string)t["text"] == "Other")["icon"]);

            // The mobile tree comes flattened: root type 2 at depth 0 and its three children at
            // depth 1, four entries in all.
            var mobile = Data(admin.GetJson("Inventory/GetAssetTypesTreeForMobile?rootAssetTypeId=2"));
            Assert.Equal(4, (int)mobile["count"]);
            Assert.Equal(new[] { 0, 1, 1, 1 }, mobile["treeHierarchy"].Select(t => (int)t["depth"]));

            // Type images are served with the icon media type; only the first byte of the content
            // is checked.
            var icon = admin.Get("Inventory/GetAssetTypeImage/2");
            Assert.Equal("image/x-icon", icon.Content.Headers.ContentType.MediaType);
            Assert.Equal(0x89, icon.Content.ReadAsByteArrayAsync().Result[0]);

            var asset = NewSavedAsset(admin, UniqueIdentifier("GR"), a => { });
            var guid = (string)asset["Guid"];
            var picture = new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };
            // A separate HttpClient shares the administrator's cookie container, so the multipart
            // upload runs in the same signed-in session.
            using (var http = new HttpClient(new HttpClientHandler { CookieContainer = admin.Cookies }) { BaseAddress = _server.BaseAddress })
            using (var form = new MultipartFormDataContent())
            {
                form.Add(new ByteArrayContent(picture), "file", "front.png");
                // An empty file is listed under ERRLIST while the non-empty one goes to
                // SUCCESSLIST.
                form.Add(new ByteArrayContent(new byte[0]), "empty", "empty.png");
                var answer = http.PostAsync("Inventory/AddAssetGraphic?guid=" + guid, form).Result.Content.ReadAsStringAsync().Result;
                Assert.Contains("\"SUCCESSLIST\":[\"front.png\"]", answer);
                Assert.Contains("\"ERRLIST\":[\"empty.png\"]", answer);
            }
            // Uploaded bytes are kept as a temporary file under the asset's Guid until the asset
            // is saved.
            Assert.Equal(picture, admin.Get("Inventory/GetAssetGraphic?guid=" + guid + "&isTemporaryFile=true").Content.ReadAsByteArrayAsync().Result);

            // Setting IsAssetGraphicDirty makes the save store the temporary graphic; its file
            // name comes back in LastSavedAssetGraphicFileName.
            asset["IsAssetGraphicDirty"] = true;
            var saved = Data(admin.PostJson("Inventory/SaveAsset", "asset", asset.ToString()));
            Assert.Equal("front.png", (string)saved["LastSavedAssetGraphicFileName"]);
            var stored = admin.Get("Inventory/GetAssetGraphic?guid=" + guid + "&isTemporaryFile=false");
            Assert.Equal("image/png", stored.Content.Headers.ContentType.MediaType);
            Assert.Equal(picture, stored.Content.ReadAsByteArrayAsync().Result);

            // Once the stored graphic is deleted, the same call answers with image/gif instead of
            // the uploaded bytes.
            Data(admin.GetJson("Inventory/DeleteAssetGraphic?guid=" + guid + "&isTemporaryFile=false"));
            Assert.Equal("image/gif", admin.Get("Inventory/GetAssetGraphic?guid=" + guid + "&isTemporaryFile=false").Content.Headers.ContentType.MediaType);
        }

        [Fact]
        public void TrackedItemsAreMadeEditedCheckedDeletedMovedAndPromoted()
        {
            var admin = _server.SignedIn();
            var asset = NewSavedAsset(admin, UniqueIdentifier("TI"), a => { });
            var target = NewSavedAsset(admin, UniqueIdentifier("TT"), a => { });
            var guid = (string)asset["Guid"];
            // Ids of the two assets, the first holding the items and the second receiving a
            // transfer.
            var ids = new[] { asset["Id"], target["Id"] }.Select(t => (int)t).ToArray();

            // A new tracked item gets a negative id and lives in the asset's session under its
            // Guid until the asset is saved.
            var item = Data(admin.GetJson("Inventory/NewTrackedItem?guid=" + guid + "&productId=1"))["item"];
            int itemId = (int)item["Id"];
            Assert.True(itemId < 0);
            Assert.Equal("Keyboard K100", (string)item["Product"]);
            item["SerialNumber"] = "KB-1001";
            item["Note"] = "Spare";
            Data(admin.PostJson("Inventory/SaveTrackedItem?guid=" + guid, "item", item.ToString()));
            Assert.Equal("Spare", (string)Data(admin.GetJson("Inventory/OpenTrackedItem?guid=" + guid + "&id=" + itemId))["item"]["Note"]);
            // The serial just saved counts as a duplicate for this item id, while a fresh unique
            // serial does not.
            Assert.True((bool)Data(admin.GetJson("Inventory/IsDuplicateSerialNumber?guid=" + guid + "&itemId=" + itemId + "&serialNumber=KB-1001"))["duplicated"]);
            Assert.False((bool)Data(admin.GetJson("Inventory/IsDuplicateSerialNumber?guid=" + guid + "&itemId=" + itemId + "&serialNumber=" + UniqueIdentifier("SN")))["duplicated"]);

            // The second item is deleted before the asset is saved and can no longer be opened, so
            // the save below stores only one item.
            var second = (int)Data(admin.GetJson("Inventory/NewTrackedItem?guid=" + guid + "&productId=2"))["item"]["Id"];
            Data(admin.PostJson("Inventory/DeleteTrackedItems?guid=" + guid, "ids", "[" + second + "]"));
            Assert.False((bool)admin.GetJson("Inventory/OpenTrackedItem?guid=" + guid + "&id=" + second)["success"]);

            Data(admin.PostJson("Inventory/SaveAsset", "asset", asset.ToString()));
            Assert.Equal(1, (int)Data(admin.PostJson("Inventory/GetTrackedItemsCount", "assetIds", "[" + ids[0] + "]"))["countItems"]);

            var moved = (int)Data(admin.GetJson("Inventory/NewTrackedItem?guid=" + guid + "&productId=2"))["item"]["Id"];
            // One item moves to the other asset, and another goes to unassigned equipment; the
            // count over both assets is 2, so the unassigned one is in neither and cannot be moved
            // again.
            Data(admin.PostJson("Inventory/TransferToAnotherAsset?guid=" + guid + "&assetId=" + ids[1], "ids", "[" + moved + "]"));
            Assert.Equal(1, (int)Data(admin.PostJson("Inventory/GetTrackedItemsCount", "assetIds", "[" + ids[1] + "]"))["countItems"]);
            var unassigned = (int)Data(admin.GetJson("Inventory/NewTrackedItem?guid=" + guid + "&productId=1"))["item"]["Id"];
            Data(admin.PostJson("Inventory/TransferToUnassigned?guid=" + guid, "ids", "[" + unassigned + "]"));
            Assert.Equal(2, (int)Data(admin.PostJson("Inventory/GetTrackedItemsCount", "assetIds", "[" + ids[0] + "," + ids[1] + "]"))["countItems"]);
            Assert.False((bool)admin.PostJson("Inventory/TransferToUnassigned?guid=" + guid, "ids", "[" + unassigned + "]")["success"]);

            var toPromote = (int)Data(admin.GetJson("Inventory/NewTrackedItem?guid=" + guid + "&productId=1"))["item"]["Id"];
            // Promoting makes a new asset of type 1 whose name is the item's product.
            var promoted = Data(admin.GetJson("Inventory/PromoteItemToAsset?guid=" + guid + "&itemId=" + toPromote + "&typeId=1"));
            Assert.Equal("Keyboard K100", (string)Data(admin.GetJson("Inventory/GetAssetProperties/" + promoted["id"]))["Properties"].Single(p => (string)p["Name"] == "name")["Value"]);
            Assert.Equal("KB-1001", (string)Data(admin.GetJson("Inventory/GetTrackedItemProperties/1"))["Properties"].Single(p => (string)p["Name"] == "serialNumber")["Value"]);
        }

        [Fact]
        public void TheAuditedAssetsHardwareIsShownEditedCapturedAndMadeIntoItemsAndAssets()
        {
            var admin = _server.SignedIn();
            admin.GetText("Application/Mobile");
            // Works on seeded asset 1, whose lock is taken here and released in the finally block,
            // so the shared asset is left free even when an assertion fails.
            var asset = Data(admin.GetJson("Inventory/OpenAsset/1"));
            var guid = (string)asset["Guid"];
            try
            {
                Assert.Equal(new[] { "Standard", "Drives only" }, Data(admin.GetJson("Inventory/GetHardwareTreeViews?assetType=Computer")).Select(v => (string)v["name"]));
                // The first audit date's id selects which audit's hardware the tree shows; an
                // unknown audit id such as 99 fails.
                var auditId = (int)Data(admin.GetJson("Inventory/GetAuditDates?guid=" + guid))[0]["auditId"];
                var tree = Data(admin.GetJson("Inventory/GetHardwareTree?guid=" + guid + "&auditId=" + auditId));
                Assert.Equal("Standard", (string)tree["hardwareTreeViewName"]);
                // Drive D: is marked Added, and C: carries its capacity formatted in GB.
                var drives = tree["tree"][0]["data"].Single(n => (string)n["name"] == "Drives");
                Assert.Equal(new[] { "C:", "D:" }, drives["data"].Select(n => (string)n["name"]));
                Assert.Equal("Added", (string)drives["data"][1]["status"]);
                Assert.Equal("476.94 GB", (string)drives["data"][0]["data"].Single(p => (string)p["name"] == "Capacity")["value"]);
                Assert.False((bool)admin.GetJson("Inventory/GetHardwareTree?guid=" + guid + "&auditId=99")["success"]);

                var mobile = admin.GetJson("Inventory/GetMobileHardwareTreeById?assetId=1");
                Assert.Equal("Computer Properties", (string)mobile["root"][0]["data"][0]["name"]);
                Assert.True((bool)admin.GetJson("Inventory/GetMobileHardwareTree?guid=" + guid)["success"]);

                // pvId selects one hardware property value; 15 holds a duration written out in
                // days, hours, minutes and seconds.
                Assert.Equal("1 days 2 hours 3 minutes 4 seconds", (string)Data(admin.GetJson("Inventory/GetHardwareAttributeEditValue?guid=" + guid + "&pvId=15"))["value"]);
                // A sticky value replaces the audited 10.2 until updates are resumed, which brings
                // the audited value back.
                Data(admin.GetJson("Inventory/EditHardwareAttribute?guid=" + guid + "&pvId=14&stickyValue=11.0"));
                Assert.Equal("11.0", (string)Data(admin.GetJson("Inventory/GetHardwareAttributeEditValue?guid=" + guid + "&pvId=14"))["value"]);
                Data(admin.GetJson("Inventory/ResumeHardwareUpdates?guid=" + guid + "&pvId=14"));
                Assert.Equal("10.2", (string)Data(admin.GetJson("Inventory/GetHardwareAttributeEditValue?guid=" + guid + "&pvId=14"))["value"]);

                var captures = Data(admin.GetJson("Inventory/GetCapturedFileNamesLookup?guid=" + guid));
                Assert.Equal(new[] { "hosts", "startup.ini" }, captures["fileCaptures"].Select(c => (string)c["Text"]));
                // Captured file content comes back as text with each line ended by a br tag.
                Assert.Equal("[startup]<br />update=weekly<br />backup=nightly<br />", admin.GetText("Inventory/GetCapturedFileContent?guid=" + guid + "&id=2"));

                // Hardware value 16 becomes a tracked item named after its product; deleting and
                // then restoring it in the session leaves it openable.
                var item = Data(admin.GetJson("Inventory/CreateTrackedItemFromHardware?guid=" + guid + "&pvId=16"))["item"];
                Assert.Equal("Contoso View 24", (string)item["Product"]);
                Data(admin.PostJson("Inventory/DeleteTrackedItems?guid=" + guid, "ids", "[" + item["Id"] + "]"));
                Data(admin.PostJson("Inventory/RestoreTrackedItems?guid=" + guid, "ids", "[" + item["Id"] + "]"));
                Assert.True((bool)admin.GetJson("Inventory/OpenTrackedItem?guid=" + guid + "&id=" + item["Id"])["success"]);

                // Promoting the same hardware value makes a new asset holding one tracked item and
                // located at Head Office.
                var promoted = (int)Data(admin.GetJson("Inventory/PromoteHardwareToAsset?guid=" + guid + "&pvId=16&typeId=4"))["assetId"];
                Assert.Equal(1, (int)Data(admin.PostJson("Inventory/GetTrackedItemsCount", "assetIds", "[" + promoted + "]"))["countItems"]);
                Assert.Equal("Head Office", (string)Data(admin.GetJson("Inventory/OpenAsset/" + promoted))["Location"]);
            }
            finally
            {
                // Runs even after a failed assertion, so asset 1 is not left locked for other
                // tests.
                admin.GetJson("Inventory/UnlockAsset?id=1&guid=" + guid);
            }
        }

        [Fact]
        public void InstalledProgramsAndFilesAreShownEditedClassedAndReconciledToTitles()
        {
            var admin = _server.SignedIn();
            // Seeded program 1 is reconciled to Office Suite with one installation.
            var program = Data(admin.GetJson("Inventory/GetInstalledProgramProperties/1"))["Properties"].ToDictionary(p => (string)p["Name"], p => (string)p["Value"]);
            Assert.Equal("Office Suite", program["softwareTitle"]);
            Assert.Equal("1", program["installationCount"]);
            Assert.Equal("officesuite.exe", (string)Data(admin.GetJson("Inventory/GetInstalledFileProperties/1"))["Properties"][0]["Value"]);
            Assert.Equal("Contoso Software", (string)Data(admin.GetJson("Inventory/GetSoftwareTitleProperties/501"))["Properties"].Single(p => (string)p["Name"] == "publisher")["Value"]);

            // The file's fields are posted as separate form values; FileVendor comes back as
            // Vendor.
            Data(admin.PostJson("Inventory/SaveInstalledFile?fileId=2", "FileDescription", "Viewer", "FileVendor", "Fabrikam Inc", "FileVersion", "4.3", "ProductDescription", "PDF Viewer Pro", "ProductVersion", "4.3"));
            // Associating with title 502 sets ReconciledSoftwareTitle on files and programs alike;
            // an unknown program id makes the call fail.
            Data(admin.GetJson("Inventory/AssociateFileWithTitle?fileId=2&titleId=502"));
            var file = Data(admin.GetJson("Inventory/GetInstalledFile/2"));
            Assert.Equal("PDF Viewer Pro", (string)file["ProductDescription"]);
            Assert.Equal("Fabrikam Inc", (string)file["Vendor"]);
            Assert.Equal("Document Tools", (string)file["ReconciledSoftwareTitle"]);

            Data(admin.GetJson("Inventory/AssociateProgramWithTitle?programId=2&titleId=502"));
            Assert.Equal("Document Tools", (string)Data(admin.GetJson("Inventory/GetInstalledProgram/2"))["ReconciledSoftwareTitle"]);
            Assert.False((bool)admin.GetJson("Inventory/AssociateProgramWithTitle?programId=999&titleId=502")["success"]);

            // States are given by name; an unknown id among the ids makes the call fail with code
            // Web.Inventory.036.
            Data(admin.PostJson("Inventory/ChangeFileState?state=Unauthorized", "ids", "[1,2]"));
            Data(admin.PostJson("Inventory/ChangeProgramState?state=Ignored", "ids", "[2]"));
            Assert.Equal("Web.Inventory.036", (string)admin.PostJson("Inventory/ChangeProgramState?state=Ignored", "ids", "[2,999]")["errorCode"]);
        }

        [Fact]
        public void AuditAndMergeRequestsAreTrackedCancelledAndAuditHistoryIsQueuedForPurge()
        {
            var admin = _server.SignedIn();
            // An empty id list gives -1 instead of a request id.
            Assert.Equal(-1, (int)Data(admin.PostJson("Inventory/AuditWorkstations", "assetIds", "[]"))["id"]);
            var audit = (int)Data(admin.PostJson("Inventory/AuditWorkstations", "assetIds", "[1,2]"))["id"];
            // The audit request id is accepted by the merge progress call too.
            Data(admin.GetJson("Inventory/GetMergeRequestProgress?mergeRequestId=" + audit));

            // A merge request is made, its progress tracking stopped and then the request
            // cancelled; an unknown request id fails.
            var merge = (int)Data(admin.GetJson("Inventory/MergeAuditData"))["id"];
            Data(admin.GetJson("Inventory/StopMergeProgressTracking?mergeRequestId=" + merge));
            Data(admin.GetJson("Inventory/CancelMergeRequest?mergeRequestId=" + merge));
            Assert.False((bool)admin.GetJson("Inventory/GetMergeRequestProgress?mergeRequestId=999999")["success"]);

            // Extended information comes back as text with its angle brackets HTML-encoded.
            Assert.Equal("Audit agent reported: 2 drives, 1 monitor, &lt;2&gt; files captured.", admin.GetText("Inventory/GetAuditQueueExtendedInformation?auditQueId=1"));
            // Purging by rows counts only known assets, 1 of the two ids; the other two scopes
            // count at least the two seeded assets.
            Assert.Equal(1, (int)Data(admin.PostJson("Inventory/PurgeAuditHistory?purgeScope=RowsSelected", "ids", "[1,999999]"))["AssetsRequestedForPurge"]);
            Assert.True((int)Data(admin.GetJson("Inventory/PurgeAuditHistory?purgeScope=AllMatchingCriteria"))["AssetsRequestedForPurge"] >= 2);
            Assert.True((int)Data(admin.GetJson("Inventory/PurgeAuditHistory?purgeScope=AllOnGridView&gridViewName=WebGrid.11"))["AssetsRequestedForPurge"] >= 2);
        }

        /// <summary>
        /// Prefix, a dash and the first eight hex digits of a new Guid, for example LT-1a2b3c4d, so
        /// repeated runs are unlikely to reuse an identifier.
        /// </summary>
        internal static string UniqueIdentifier(string prefix)
        {
            return prefix + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>
        /// Makes a laptop, lets the caller fill its fields and saves it; gives the saved asset,
        /// still open and locked under its Guid.
        /// </summary>
        internal static JObject NewSavedAsset(TrackItClient client, string identifier, Action<JObject> fill)
        {
            // The fill runs after the identifier is set, so it could replace it, and before the
            // save, so whatever it sets is stored.
            var asset = (JObject)Data(client.GetJson("Inventory/NewAsset?type=" + LaptopTypeId));
            asset["Identifier"] = identifier;
            fill(asset);
            return (JObject)Data(client.PostJson("Inventory/SaveAsset", "asset", asset.ToString()));
        }
    }
}
