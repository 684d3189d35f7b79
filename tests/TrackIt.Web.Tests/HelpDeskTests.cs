using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TrackIt.Web.Tests
{
    /// <summary>
    /// The help desk jobs, through the program's HTTP answers. Seeded: users 1 Alice Archer
    /// (Head Office, Accounting, 100, rate 40) and 2 Bob Baker; statuses 1 Open and 4 Closed;
    /// priorities High (4 hours, Gold) and Medium; types Hardware/Printer/Paper Jam and Network
    /// (skill routing to Terry Tech); the message templates.
    /// </summary>
    [Collection("web")]
    public class HelpDeskTests
    {
        private const int OpenStatusId = 1;
        private const int ClosedStatusId = 4;

        private readonly WebServerFixture _server;

        public HelpDeskTests(WebServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void AWorkOrderIsSavedReadBackAndAnotherTechnicianIsToldWhoHoldsIt()
        {
            var admin = _server.SignedIn();
            var saved = NewSavedWorkOrder(admin, "Printer jams on floor 2", w => { w["Priority"] = "high"; w["Type"] = "Hardware"; w["SubType"] = "printer"; w["RequestorUserId"] = 1; },
                "[{\"WorkOrderNoteTypeId\":1,\"FullText\":\"It jams on every page\",\"CreatedBy\":\"Administrator\",\"CreatedDate\":\"2026-12-14T10:00:00\"}]");
            int id = (int)saved["Id"];
            Assert.True((bool)saved["WasLocked"]);
            Assert.Equal("High", (string)saved["Priority"]);
            Assert.Equal("Printer", (string)saved["SubType"]);

            var read = Data(admin.GetJson("HelpDesk/GetWorkOrder/" + id))["Work_Order_DTO"];
            Assert.Equal("Printer jams on floor 2", (string)read["Summary"]);
            Assert.Equal("Alice Archer", (string)read["RequestorName"]);
            Assert.Equal("Open", (string)read["StatusName"]);

            var tech = _server.SignedIn("tech");
            var seen = Data(tech.PostJson("HelpDesk/OpenWorkOrder", "id", id.ToString()));
            Assert.False((bool)seen["WasLocked"]);
            Assert.Equal("Administrator", (string)seen["LockedBy"]);
            Assert.True((bool)seen["IsReadOnly"]);

            Data(admin.PostJson("HelpDesk/UnlockWorkOrder", "guid", (string)saved["Guid"]));
            Assert.Equal(JTokenType.Null, admin.PostJson("HelpDesk/VerifyOpenWorkOrderAction", "id", id.ToString())["data"].Type);
        }

        [Fact]
        public void CopiesAreStoredAndDeletingSkipsWhatAnotherTechnicianHolds()
        {
            var admin = _server.SignedIn();
            var saved = NewSavedWorkOrder(admin, "Laptop screen flickers", w => { w["Location"] = "Warehouse"; });
            Data(admin.PostJson("HelpDesk/UnlockWorkOrder", "guid", (string)saved["Guid"]));

            var copies = Data(admin.PostJson("HelpDesk/CopyWorkOrder", "id", (string)saved["Id"], "numberOfCopies", "2", "copyAttachments", "false", "copyAssignments", "false"))["CopiedWorkOrders"].Select(c => (int)c).ToList();
            Assert.Equal(2, copies.Count);
            var copy = Data(admin.GetJson("HelpDesk/GetWorkOrder/" + copies[0]))["Work_Order_DTO"];
            Assert.Equal("Laptop screen flickers", (string)copy["Summary"]);
            Assert.Equal("Warehouse", (string)copy["Location"]);

            var tech = _server.SignedIn("tech");
            Data(tech.PostJson("HelpDesk/OpenWorkOrder", "id", copies[1].ToString()));
            var refused = admin.PostJson("HelpDesk/CopyWorkOrder", "id", copies[1].ToString(), "numberOfCopies", "1", "copyAttachments", "false", "copyAssignments", "false");
            Assert.False((bool)refused["success"]);
            Assert.EndsWith("it is locked by Terry Tech.", (string)refused["errorMessage"]);

            var deleted = Data(admin.PostJson("HelpDesk/DeleteWorkOrders", "ids", copies[0].ToString(), "ids", copies[1].ToString(), "ids", "999999"));
            Assert.Equal(new[] { copies[0] }, deleted["DeletedWorkOrderIds"].Select(i => (int)i));
            Assert.Equal(new[] { copies[1], 999999 }, deleted["FailedWorkOrderIds"].Select(i => (int)i));
            Assert.False((bool)admin.GetJson("HelpDesk/GetWorkOrder/" + copies[0])["success"]);
        }

        [Fact]
        public void SavingChecksRequiredFieldsAndListsAndClosingIsToldApart()
        {
            var admin = _server.SignedIn();
            var empty = SaveWorkOrder(admin, Data(admin.PostJson("HelpDesk/NewWorkOrder", "summary", "")), "[]");
            Assert.False((bool)empty["success"]);
            Assert.Equal("Error saving the work order. The field Summary is required.", (string)empty["errorMessage"]);

            var dto = Data(admin.PostJson("HelpDesk/NewWorkOrder", "summary", "Unknown priority"));
            dto["Priority"] = "Urgent";
            var unknown = SaveWorkOrder(admin, dto, "[]");
            Assert.Equal("Error saving the work order. Priority \"Urgent\" is not in its list.", (string)unknown["errorMessage"]);

            Assert.True((bool)Data(admin.GetJson("HelpDesk/IsWorkOrderStatusClosed?statusId=" + ClosedStatusId))["IsClosed"]);
            Assert.False((bool)Data(admin.GetJson("HelpDesk/IsWorkOrderStatusClosed?statusId=" + OpenStatusId))["IsClosed"]);
            var saved = NewSavedWorkOrder(admin, "Toner low", w => { });
            var criteria = Data(admin.GetJson("HelpDesk/GetWorkOrderStatusChangeCriteria?workOrderId=" + saved["Id"] + "&newStatusId=" + ClosedStatusId));
            Assert.True((bool)criteria["IsClosingOpenWorkOrder"]);
            Assert.False((bool)criteria["IsReopeningClosedWorkOrder"]);
        }

        internal static JToken NewSavedWorkOrder(TrackItClient client, string summary, Action<JToken> edit, string addedNotes = "[]")
        {
            var dto = Data(client.PostJson("HelpDesk/NewWorkOrder", "summary", summary));
            edit(dto);
            return Data(SaveWorkOrder(client, dto, addedNotes))["WorkOrderDTO"];
        }

        internal static JObject SaveWorkOrder(TrackItClient client, JToken dto, string addedNotes)
        {
            return client.PostJson("HelpDesk/SaveWorkOrder", "workOrderDTO", dto.ToString(), "deletedNoteIds", "[]", "addedNotes", addedNotes, "modifiedNotes", "[]", "includeNotes", "true");
        }

        internal static JToken Data(JObject answer)
        {
            Assert.True((bool)answer["success"], (string)answer["errorMessage"]);
            return answer["data"];
        }
    }
}
