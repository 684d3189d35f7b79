using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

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
        private const int LaptopTypeId = 6;

        private readonly WebServerFixture _server;

        public InventoryTests(WebServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void AnAssetIsMadeSavedAndOpenedWhileAnotherTechnicianIsToldWhoHoldsIt()
        {
            var admin = _server.SignedIn();
            var identifier = UniqueIdentifier("LT");
            var saved = NewSavedAsset(admin, identifier, a => { a["Location"] = "Warehouse"; a["UserId"] = 2; a["Description"] = "Loaner"; });
            int id = (int)saved["Id"];
            Assert.True(id > 0);
            Assert.True((bool)saved["WasLocked"]);

            var tech = _server.SignedIn("tech");
            var seen = Data(tech.GetJson("Inventory/OpenAsset/" + id));
            Assert.Equal(identifier, (string)seen["Identifier"]);
            Assert.Equal("Warehouse", (string)seen["Location"]);
            Assert.Equal(2, (int)seen["UserId"]);
            Assert.Equal("Computer/Laptop", (string)seen["TypeName"]);
            Assert.False((bool)seen["WasLocked"]);
            Assert.Equal("Administrator", (string)seen["LockedBy"]);

            Data(admin.GetJson("Inventory/UnlockAsset?id=" + id + "&guid=" + saved["Guid"]));
            var second = Data(tech.GetJson("Inventory/OpenAsset/" + id));
            Assert.True((bool)second["WasLocked"]);
            Data(tech.GetJson("Inventory/UnlockAsset?id=" + id + "&guid=" + second["Guid"]));
        }

        [Fact]
        public void DepartmentAndNumberFollowEachOtherAndTheAssetFollowsItsNewUser()
        {
            var admin = _server.SignedIn();
            var asset = NewSavedAsset(admin, UniqueIdentifier("DP"), a => { });
            var guid = (string)asset["Guid"];

            var department = Data(admin.GetJson("Inventory/HandleDepartmentChanged?department=&departmentNumber=&newDepartment=Sales&guid=" + guid));
            Assert.Equal("Sales", (string)department["Department"]);
            Assert.Equal("200", (string)department["DepartmentNumber"]);

            var number = Data(admin.GetJson("Inventory/HandleDepartmentNumberChanged?department=Sales&departmentNumber=200&newDepartmentNumber=300&guid=" + guid));
            Assert.Equal("Shipping", (string)number["Department"]);
            Assert.Equal("300", (string)number["DepartmentNumber"]);

            Data(admin.GetJson("Inventory/HandleLocationChanged?newLocation=Warehouse&guid=" + guid));
            var user = Data(admin.GetJson("Inventory/HandleUserChanged?newUserId=1&newUserName=Alice&guid=" + guid));
            Assert.Equal(1, (int)user["UserId"]);
            Assert.Equal("Head Office", (string)user["Location"]);
            Assert.Equal("Accounting", (string)user["Department"]);

            var unknown = admin.GetJson("Inventory/HandleUserChanged?newUserId=999&newUserName=Nobody&guid=" + guid);
            Assert.False((bool)unknown["success"]);
            Assert.StartsWith("Error updating User to Nobody.", (string)unknown["errorMessage"]);
        }

        [Fact]
        public void CopiesAreStoredAndAssetsAreDeletedOrRetiredUnlessHeldByAnother()
        {
            var admin = _server.SignedIn();
            var asset = NewSavedAsset(admin, UniqueIdentifier("CP"), a => { a["Department"] = "Sales"; });
            int id = (int)asset["Id"];
            Data(admin.GetJson("Inventory/UnlockAsset?id=" + id + "&guid=" + asset["Guid"]));

            var copies = Data(admin.GetJson("Inventory/CopyAsset?id=" + id + "&numberOfCopies=2&copyItems=true"));
            var copyIds = copies["copyIds"].Select(t => (int)t).ToArray();
            Assert.Equal(2, copyIds.Length);
            Assert.Equal(JTokenType.Null, copies["message"].Type);
            Assert.Equal("Sales", (string)Data(admin.GetJson("Inventory/OpenAsset/" + copyIds[0]))["Department"]);

            var tech = _server.SignedIn("tech");
            var held = Data(tech.GetJson("Inventory/OpenAsset/" + copyIds[1]));
            Assert.True((bool)held["WasLocked"]);
            var refused = Data(admin.GetJson("Inventory/CopyAsset?id=" + copyIds[1] + "&numberOfCopies=1&copyItems=false"));
            Assert.Equal("Unable to lock asset.  Copy aborted.", (string)refused["message"]);

            var deleted = Data(admin.PostJson("Inventory/DeleteAssets", "assetIds", "[" + copyIds[1] + "," + copyIds[0] + ",999999]", "transferItemsToUnassignedEquipment", "true"));
            Assert.Equal(new[] { copyIds[0] }, deleted["DeletedIds"].Select(t => (int)t));
            Assert.Equal(new[] { copyIds[1] }, deleted["LockedIds"].Select(t => (int)t));
            Assert.Equal(new[] { 999999 }, deleted["NotFoundIds"].Select(t => (int)t));
            Assert.False((bool)admin.GetJson("Inventory/GetAssetPreviewNote/" + copyIds[0])["success"]);

            var retired = Data(admin.PostJson("Inventory/RetireAssets", "assetIds", "[" + id + "]", "retireDateTime", "\"2026-12-01T10:00:00\""));
            Assert.Equal(new[] { id }, retired["RetiredIds"].Select(t => (int)t));
            var again = Data(admin.PostJson("Inventory/RetireAssets", "assetIds", "[" + id + "]", "retireDateTime", "\"2026-12-02T10:00:00\""));
            Assert.Equal(new[] { id }, again["AlreadyRetiredIds"].Select(t => (int)t));
            var reopened = Data(admin.GetJson("Inventory/OpenAsset/" + id));
            Assert.Equal(1, (int)reopened["State"]);
            Assert.Equal("This asset cannot be copied.", (string)Data(admin.GetJson("Inventory/CopyAsset?id=" + id + "&numberOfCopies=1&copyItems=false"))["message"]);
        }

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
            var asset = (JObject)Data(client.GetJson("Inventory/NewAsset?type=" + LaptopTypeId));
            asset["Identifier"] = identifier;
            fill(asset);
            return (JObject)Data(client.PostJson("Inventory/SaveAsset", "asset", asset.ToString()));
        }

        internal static JToken Data(JObject answer)
        {
            Assert.True((bool)answer["success"], (string)answer["errorMessage"]);
            return answer["data"];
        }
    }
}
