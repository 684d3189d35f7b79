/*
 * Covers the help desk work order endpoints through the server's HTTP answers: creating and
 * saving, locking between technicians, copying and deleting, rule-driven field changes, incidents
 * and their assignments, previews and audit trail, and messages. Work orders are built with
 * NewSavedWorkOrder, which asks the server for a new DTO, lets the test edit it and posts it
 * through SaveWorkOrder. The saved work order comes back locked by the saving client, so tests
 * unlock it with its Guid before another client or a later step needs it. Tests that change work
 * orders create their own and take ids from the answers, since the server and its data are shared.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static TrackIt.Web.Tests.TrackItClient;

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
            // Priority and subtype are sent in lower case and come back in the casing of their
            // lists, so saving matches list values without regard to case.
            var saved = NewSavedWorkOrder(admin, "Printer jams on floor 2", w => { w["Priority"] = "high"; w["Type"] = "Hardware"; w["SubType"] = "printer"; w["RequestorUserId"] = 1; },
                "[{\"WorkOrderNoteTypeId\":1,\"FullText\":\"It jams on every page\",\"CreatedBy\":\"Administrator\",\"CreatedDate\":\"2026-12-14T10:00:00\"}]");
            int id = (int)saved["Id"];
            // WasLocked true means the saving client now holds the lock.
            Assert.True((bool)saved["WasLocked"]);
            Assert.Equal("High", (string)saved["Priority"]);
            Assert.Equal("Printer", (string)saved["SubType"]);

            var read = Data(admin.GetJson("HelpDesk/GetWorkOrder/" + id))["Work_Order_DTO"];
            Assert.Equal("Printer jams on floor 2", (string)read["Summary"]);
            Assert.Equal("Alice Archer", (string)read["RequestorName"]);
            Assert.Equal("Open", (string)read["StatusName"]);

            var desk = _server.SignedIn("desk");
            // Opening while another technician holds the lock does not fail. The answer is
            // read-only, names the holder and reports that no lock was taken.
            var seen = Data(desk.PostJson("HelpDesk/OpenWorkOrder", "id", id.ToString()));
            Assert.False((bool)seen["WasLocked"]);
            Assert.Equal("Administrator", (string)seen["LockedBy"]);
            Assert.True((bool)seen["IsReadOnly"]);

            Data(admin.PostJson("HelpDesk/UnlockWorkOrder", "guid", (string)saved["Guid"]));
            // After the unlock, the check before opening answers null data, meaning nothing stands
            // in the way.
            Assert.Equal(JTokenType.Null, admin.PostJson("HelpDesk/VerifyOpenWorkOrderAction", "id", id.ToString())["data"].Type);
            // "tech" may not open work orders at all, so the refusal is about permission rather
            // than the lock. The next line shows that "desk" now gets the lock the administrator
            // released.
            Assert.EndsWith("not authorized to perform this operation.", (string)_server.SignedIn("tech").PostJson("HelpDesk/OpenWorkOrder", "id", id.ToString())["errorMessage"]);
            Assert.True((bool)Data(desk.PostJson("HelpDesk/OpenWorkOrder", "id", id.ToString()))["WasLocked"]);
        }

        [Fact]
        public void CopiesAreStoredAndDeletingSkipsWhatAnotherTechnicianHolds()
        {
            var admin = _server.SignedIn();
            var saved = NewSavedWorkOrder(admin, "Laptop screen flickers", w => { w["Location"] = "Warehouse"; });
            Data(admin.PostJson("HelpDesk/UnlockWorkOrder", "guid", (string)saved["Guid"]));

            // Two copies are made without attachments or assignments. The copy keeps the summary
            // and the location set on the source.
            var copies = Data(admin.PostJson("HelpDesk/CopyWorkOrder", "id", (string)saved["Id"], "numberOfCopies", "2", "copyAttachments", "false", "copyAssignments", "false"))["CopiedWorkOrders"].Select(c => (int)c).ToList();
            Assert.Equal(2, copies.Count);
            var copy = Data(admin.GetJson("HelpDesk/GetWorkOrder/" + copies[0]))["Work_Order_DTO"];
            Assert.Equal("Laptop screen flickers", (string)copy["Summary"]);
            Assert.Equal("Warehouse", (string)copy["Location"]);

            // "desk" locks the second copy, so the administrator's attempt to copy it is refused
            // with a message that names who holds it.
            Data(_server.SignedIn("desk").PostJson("HelpDesk/OpenWorkOrder", "id", copies[1].ToString()));
            var refused = admin.PostJson("HelpDesk/CopyWorkOrder", "id", copies[1].ToString(), "numberOfCopies", "1", "copyAttachments", "false", "copyAssignments", "false");
            Assert.False((bool)refused["success"]);
            Assert.EndsWith("it is locked by Dana Desk.", (string)refused["errorMessage"]);

            // The ids go as repeated "ids" form fields. Deletion goes on past failures: the copy
            // locked by "desk" and the id that does not exist are reported in FailedWorkOrderIds
            // in the order sent, and only the free copy is deleted.
            var deleted = Data(admin.PostJson("HelpDesk/DeleteWorkOrders", "ids", copies[0].ToString(), "ids", copies[1].ToString(), "ids", "999999"));
            Assert.Equal(new[] { copies[0] }, deleted["DeletedWorkOrderIds"].Select(i => (int)i));
            Assert.Equal(new[] { copies[1], 999999 }, deleted["FailedWorkOrderIds"].Select(i => (int)i));
            // A deleted work order no longer reads; the answer reports success false.
            Assert.False((bool)admin.GetJson("HelpDesk/GetWorkOrder/" + copies[0])["success"]);
        }

        [Fact]
        public void SavingChecksRequiredFieldsAndListsAndClosingIsToldApart()
        {
            var admin = _server.SignedIn();
            // A new DTO with an empty summary fails the required-field check, so the save answers
            // success false with the message, and Data is not applied to it.
            var empty = SaveWorkOrder(admin, Data(admin.PostJson("HelpDesk/NewWorkOrder", "summary", "")), "[]");
            Assert.False((bool)empty["success"]);
            Assert.Equal("Error saving the work order. The field Summary is required.", (string)empty["errorMessage"]);

            var dto = Data(admin.PostJson("HelpDesk/NewWorkOrder", "summary", "Unknown priority"));
            dto["Priority"] = "Urgent";
            var unknown = SaveWorkOrder(admin, dto, "[]");
            // A priority that is not in its list is refused, and the message quotes the value as
            // sent.
            Assert.Equal("Error saving the work order. Priority \"Urgent\" is not in its list.", (string)unknown["errorMessage"]);

            Assert.True((bool)Data(admin.GetJson("HelpDesk/IsWorkOrderStatusClosed?statusId=" + ClosedStatusId))["IsClosed"]);
            Assert.False((bool)Data(admin.GetJson("HelpDesk/IsWorkOrderStatusClosed?statusId=" + OpenStatusId))["IsClosed"]);
            var saved = NewSavedWorkOrder(admin, "Toner low", w => { });
            // For an open work order and the closed status, the criteria report a close and not a
            // reopen.
            var criteria = Data(admin.GetJson("HelpDesk/GetWorkOrderStatusChangeCriteria?workOrderId=" + saved["Id"] + "&newStatusId=" + ClosedStatusId));
            Assert.True((bool)criteria["IsClosingOpenWorkOrder"]);
            Assert.False((bool)criteria["IsReopeningClosedWorkOrder"]);
        }

        [Fact]
        public void FieldChangesOnAnOpenWorkOrderAnswerTheFieldsTheRulesFilled()
        {
            var admin = _server.SignedIn();
            var guid = (string)Data(admin.PostJson("HelpDesk/NewWorkOrder", "summary", "Network is slow"))["Guid"];

            // Setting the requestor fills location, department and rate from that user's record.
            var requestor = Data(admin.PostJson("HelpDesk/HandleWorkOrderRequestorChanged", "guid", guid, "userId", "1"));
            Assert.Equal("Head Office", (string)requestor["Location"]);
            Assert.Equal("Accounting", (string)requestor["Department"]);
            Assert.Equal(40.0, (double)requestor["Rate"]);
            // Hours feed the charge through the rate filled above. For example, 2.5 hours at rate
            // 40 gives a charge of 100.
            Assert.Equal(100.0, (double)Data(admin.PostJson("HelpDesk/HandleHoursChanged", "guid", guid, "hours", "2.5"))["Charge"]);

            // The priority is matched to its list entry, which brings its service level and a
            // policy due date.
            var priority = Data(admin.PostJson("HelpDesk/HandlePriorityChanged", "guid", guid, "priority", "high"));
            Assert.Equal("High", (string)priority["Priority"]);
            Assert.Equal("Gold", (string)priority["SLAName"]);
            Assert.NotEqual(JTokenType.Null, priority["PolicyDueDate"].Type);

            // Changing the type to "network" clears the subtype "Printer", which does not fit the
            // new type, and proposes the skill-routing technician. ApplySkillRoutingTechnician
            // then makes that technician the assignee.
            var type = Data(admin.PostJson("HelpDesk/HandleTypeChanged", "guid", guid, "type", "network", "subtype", "Printer", "category", ""));
            Assert.Equal("Network", (string)type["Type"]);
            Assert.Equal(JTokenType.Null, type["SubType"].Type);
            Assert.Equal("Terry Tech", (string)type["SkillRoutingTechnician"]);
            Assert.Equal("Terry Tech", (string)Data(admin.PostJson("HelpDesk/ApplySkillRoutingTechnician", "guid", guid))["AssignedTechnician"]);

            // Department and department number are looked up in both directions. Number 300 gives
            // its department, and the name "sales", matched regardless of case, fills in its
            // number 200.
            var number = Data(admin.PostJson("HelpDesk/HandleWorkOrderDepartmentNumberChanged", "guid", guid, "departmentNumber", "300"));
            Assert.Equal("Shipping", (string)number["Department"]);
            var department = Data(admin.PostJson("HelpDesk/HandleWorkOrderDepartmentChanged", "guid", guid, "department", "sales"));
            Assert.Equal("Sales", (string)department["Department"]);
            Assert.Equal("200", (string)department["DepartmentNumber"]);
            Assert.Equal("Warehouse", (string)Data(admin.PostJson("HelpDesk/HandleLocationChanged", "guid", guid, "location", "warehouse"))["Location"]);
            // The technician name is matched regardless of case, and the change answers that
            // technician's e-mail address.
            Assert.Equal("tech@helpdesk.test", (string)Data(admin.PostJson("HelpDesk/HandleAssignedTechnicianChanged", "guid", guid, "assignedTechnician", "terry tech"))["TechnicianEmailAddress"]);
            // An unknown technician name answers Result false.
            Assert.False((bool)Data(admin.GetJson("HelpDesk/CheckAccessToTechnician?technician=Nobody"))["Result"]);
        }

        [Fact]
        public void AssignmentsAreAddedPromotedAndMovedUnderAnIncidentAndClosingTheIncidentClosesThem()
        {
            var admin = _server.SignedIn();
            var incident = NewSavedWorkOrder(admin, "Office move", w => { w["Location"] = "Head Office"; });
            int incidentId = (int)incident["Id"];
            Data(admin.PostJson("HelpDesk/UnlockWorkOrder", "guid", (string)incident["Guid"]));

            // A new assignment starts as an assignment of the given incident and takes the
            // parent's location.
            var assignment = Data(admin.PostJson("HelpDesk/NewAssignment", "parentWorkOrderId", incidentId.ToString()));
            Assert.True((bool)assignment["IsAssignment"]);
            Assert.Equal("Head Office", (string)assignment["Location"]);
            assignment["Summary"] = "Move the printers";
            var notes = "[{\"WorkOrderNoteTypeId\":1,\"FullText\":\"Two desks\",\"CreatedBy\":\"Administrator\",\"CreatedDate\":\"2026-12-14T10:00:00\"},"
                + "{\"WorkOrderNoteTypeId\":2,\"FullText\":\"Van booked\",\"CreatedBy\":\"Administrator\",\"CreatedDate\":\"2026-12-14T10:05:00\"}]";
            // The save answer wraps the saved DTO under WorkOrderDTO. The two notes posted with it
            // are stored with the assignment.
            var savedAssignment = Data(SaveWorkOrder(admin, assignment, notes))["WorkOrderDTO"];
            Data(admin.PostJson("HelpDesk/UnlockWorkOrder", "guid", (string)savedAssignment["Guid"]));
            Assert.True((bool)Data(admin.GetJson("HelpDesk/HasAssignments?incidentId=" + incidentId))["Result"]);

            // A separate work order with the same two notes is moved under the incident, and the
            // move answers the ids it changed.
            var other = NewSavedWorkOrder(admin, "Desk phone dead", w => { }, notes);
            Data(admin.PostJson("HelpDesk/UnlockWorkOrder", "guid", (string)other["Guid"]));
            // The incident summary answers "#<id> <summary>".
            Assert.Equal("#" + incidentId + " Office move", (string)Data(admin.GetJson("HelpDesk/GetAssignToIncidentSummary/" + incidentId))["Summary"]);
            var moved = Data(admin.PostJson("HelpDesk/AssignToIncident", "ids", (string)other["Id"], "parentId", incidentId.ToString()));
            Assert.Equal(new[] { (int)other["Id"] }, moved["ModifiedWorkOrderIds"].Select(i => (int)i));

            // Promoting turns the assignment into an incident of its own. "desk" then gets the
            // lock, because the administrator unlocked it earlier, and both notes are kept.
            Data(admin.PostJson("HelpDesk/PromoteAssignment", "id", (string)savedAssignment["Id"]));
            var desk = _server.SignedIn("desk");
            var promoted = Data(desk.PostJson("HelpDesk/OpenWorkOrder", "id", (string)savedAssignment["Id"], "includeNotes", "true"));
            Assert.True((bool)promoted["IsIncident"]);
            Assert.True((bool)promoted["WasLocked"]);
            Assert.Equal(2, promoted["Notes"].Count());
            // Passing lockWorkOrder false reads the moved work order without taking its lock. Now
            // an assignment, it keeps both of its notes.
            var movedIncident = Data(desk.PostJson("HelpDesk/OpenWorkOrder", "id", (string)other["Id"], "lockWorkOrder", "false", "includeNotes", "true"));
            Assert.True((bool)movedIncident["IsAssignment"]);
            Assert.Equal(2, movedIncident["Notes"].Count());

            var open = Data(admin.PostJson("HelpDesk/OpenWorkOrder", "id", incidentId.ToString()));
            // After the promotion only the moved work order remains under the incident, so the
            // count is 1.
            Assert.Equal(1, (int)open["AssignmentCount"]);
            open["StatusId"] = ClosedStatusId;
            var closed = Data(SaveWorkOrder(admin, open, "[]"));
            // Closing the incident also closes its assignment. The save lists the incident's id
            // first, then the assignment's, and the assignment then reads as closed.
            Assert.Equal(new[] { incidentId, (int)other["Id"] }, closed["ModifiedWorkOrderIds"].Select(i => (int)i));
            Assert.True((bool)Data(admin.GetJson("HelpDesk/GetWorkOrder/" + other["Id"]))["Work_Order_DTO"]["IsClosed"]);
        }

        [Fact]
        public void AnAssignmentOfAClosedIncidentIsNotReopenedAndTheSaveTellsWhy()
        {
            var admin = _server.SignedIn();
            var incident = NewSavedWorkOrder(admin, "Lab setup", w => { });
            Data(admin.PostJson("HelpDesk/UnlockWorkOrder", "guid", (string)incident["Guid"]));
            var assignment = Data(admin.PostJson("HelpDesk/NewAssignment", "parentWorkOrderId", (string)incident["Id"]));
            assignment["Summary"] = "Cables";
            var savedAssignment = Data(SaveWorkOrder(admin, assignment, "[]"))["WorkOrderDTO"];
            Data(admin.PostJson("HelpDesk/UnlockWorkOrder", "guid", (string)savedAssignment["Guid"]));

            var open = Data(admin.PostJson("HelpDesk/OpenWorkOrder", "id", (string)incident["Id"]));
            open["StatusId"] = ClosedStatusId;
            Data(SaveWorkOrder(admin, open, "[]"));
            Data(admin.PostJson("HelpDesk/UnlockWorkOrder", "guid", (string)open["Guid"]));
            // Once the incident is closed, the criteria for reopening its assignment report that
            // the parent is closed.
            Assert.True((bool)Data(admin.GetJson("HelpDesk/GetWorkOrderStatusChangeCriteria?workOrderId=" + savedAssignment["Id"] + "&newStatusId=" + OpenStatusId))["ParentWorkOrderIsClosed"]);

            var reopened = Data(admin.PostJson("HelpDesk/OpenWorkOrder", "id", (string)savedAssignment["Id"]));
            reopened["StatusId"] = OpenStatusId;
            var answer = Data(SaveWorkOrder(admin, reopened, "[]"));
            // The save answers normally but carries one status error and does not reopen the
            // assignment. Example: "Assignment #<assignment id> Cables could not be reopened
            // because its incident #<incident id> is closed."
            Assert.Equal("Assignment #" + savedAssignment["Id"] + " Cables could not be reopened because its incident #" + incident["Id"] + " is closed.", (string)answer["StatusErrors"].Single());
        }

        [Fact]
        public void PreviewPropertiesAuditTrailAndPrintShowTheSavedWorkOrder()
        {
            var admin = _server.SignedIn();
            var saved = NewSavedWorkOrder(admin, "Monitor dark", w => { w["Priority"] = "Medium"; w["RequestorUserId"] = 2; },
                "[{\"WorkOrderNoteTypeId\":1,\"FullText\":\"Screen stays black\",\"CreatedBy\":\"Administrator\",\"CreatedDate\":\"2026-12-14T10:00:00\"}]");
            int id = (int)saved["Id"];
            // The saved DTO is edited and posted again with no new notes. The second save is what
            // puts the summary and priority changes in the audit trail.
            saved["Summary"] = "Monitor dark on desk 4";
            saved["Priority"] = "High";
            Data(SaveWorkOrder(admin, saved, "[]"));

            var preview = admin.GetText("HelpDesk/GetWorkOrderPreview/" + id);
            Assert.Contains("Monitor dark on desk 4", preview);
            Assert.Contains("Screen stays black", preview);
            var note = Data(admin.GetJson("HelpDesk/GetWorkOrderPreviewNote/" + id));
            Assert.Equal("Screen stays black", (string)note["Note"]);
            // The preview note gives the first note's text with the name of its note type.
            Assert.Equal("Issue description", (string)note["NoteType"]);

            var properties = Data(admin.GetJson("HelpDesk/GetWorkOrderProperties/" + id))["Properties"];
            Assert.Equal("Bob Baker", (string)properties.Single(p => (string)p["Name"] == "requestor")["Value"]);
            // Properties are a list of named entries. The requestor reads as user 2, and no
            // assignedTechnician entry appears because none was set.
            Assert.DoesNotContain(properties, p => (string)p["Name"] == "assignedTechnician");
            // The notification properties for the requestor e-mail are addressed to the requestor,
            // user 2.
            Assert.Equal("bob@helpdesk.test", (string)Data(admin.GetJson("HelpDesk/GetNotificationProperties?id=" + id + "&messageType=EmailRequestor"))["To"]);

            var trail = Data(admin.GetJson("HelpDesk/GetWorkOrderAuditTrail/" + id));
            // The trail has one entry per save. The first records the note set at creation. The
            // second lists each changed field, "from" and "to", in the order asserted.
            Assert.Equal(2, trail.Count());
            Assert.Contains(trail[0]["data"], i => (string)i["First"] == "Note set to \"Screen stays black\"");
            Assert.Equal(new[] { "Summary changed from \"Monitor dark\" to \"Monitor dark on desk 4\"", "Priority changed from \"Medium\" to \"High\"" },
                trail[1]["data"].Select(i => (string)i["First"]));

            Assert.Contains("application/pdf", admin.Post("HelpDesk/PrintWorkOrder", "ids", "[" + id + "]").Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void ASentMessageLandsInThePickupFolderAndAsANoteAndTemplatesBuildTheOthers()
        {
            var admin = _server.SignedIn();
            var saved = NewSavedWorkOrder(admin, "VPN drops", w => { w["RequestorUserId"] = 1; w["AssignedTechnician"] = "Terry Tech"; w["Priority"] = "High"; });
            int id = (int)saved["Id"];
            Data(admin.PostJson("HelpDesk/UnlockWorkOrder", "guid", (string)saved["Guid"]));
            // A message note of type 4 with a To and a Cc address. The same text is used for the
            // template preview, for a direct send and as a note added while saving.
            var note = "{\"CreatedBy\":\"Administrator\",\"CreatedDate\":\"2026-12-14T11:00:00\",\"FullText\":\"We are on it.\",\"ToAddress\":\"alice@helpdesk.test\",\"CcAddress\":\"boss@helpdesk.test\",\"RecipientType\":0,\"WorkOrderNoteTypeId\":4}";

            var preview = Data(admin.PostJson("HelpDesk/BuildTemplateText", "workOrderId", id.ToString(), "workOrderNoteDTO", note));
            // The template preview starts with the note's own text.
            Assert.StartsWith("We are on it.", (string)preview["Notes"]);

            var mail = System.IO.Path.Combine(_server.WebRoot, "App_Data", "Mail");
            // The mail folder may not exist before the first message. The list of existing .eml
            // files is taken first, so that Except leaves only the files this send writes.
            var before = System.IO.Directory.Exists(mail) ? System.IO.Directory.GetFiles(mail, "*.eml") : new string[0];
            Data(admin.PostJson("HelpDesk/SendMessage", "workOrderId", id.ToString(), "saveAsDefault", "true", "workOrderNoteDTO", note));
            // Mail subjects take the form "Work order #<id>: <summary>", which picks the message
            // among the new files.
            var sent = System.IO.Directory.GetFiles(mail, "*.eml").Except(before).Select(System.IO.File.ReadAllText).Single(m => m.Contains("Subject: Work order #" + id + ": VPN drops"));
            Assert.Contains("To: alice@helpdesk.test", sent);
            before = System.IO.Directory.GetFiles(mail, "*.eml");
            var fresh = NewSavedWorkOrder(admin, "Badge reader stuck", w => { }, "[" + note + "]");
            // A message note added while saving a new work order is sent as well, and exactly one
            // new .eml file appears.
            Assert.Contains("Subject: Work order #" + fresh["Id"] + ": Badge reader stuck", System.IO.File.ReadAllText(System.IO.Directory.GetFiles(mail, "*.eml").Except(before).Single()));

            var opened = Data(admin.PostJson("HelpDesk/OpenWorkOrder", "id", id.ToString(), "includeNotes", "true"));
            // The sent message is kept as the work order's only note, with its recipient in the
            // header text.
            var message = opened["Notes"].Single();
            Assert.Equal(4, (int)message["WorkOrderNoteTypeId"]);
            Assert.Contains("To \"alice@helpdesk.test\"", (string)message["HeaderText"]);
            // After a send with saveAsDefault true, the work order's notification Cc reads the
            // message's Cc address.
            Assert.Equal("boss@helpdesk.test", (string)opened["NotificationCcAddress"]);
            // The work order opened above is unlocked again before the link builders run.
            Data(admin.PostJson("HelpDesk/UnlockWorkOrder", "guid", (string)opened["Guid"]));

            Assert.StartsWith("<a href=\"mailto:tech@helpdesk.test?subject=", (string)Data(admin.GetJson("HelpDesk/BuildTechnicianEmailMessage?workOrderId=" + id))["Link"]);
            // The text message body starts with "WO #<id>", where %23 is the percent-encoded "#".
            Assert.Contains("body=WO%20%23" + id, (string)Data(admin.GetJson("HelpDesk/BuildTechnicianTextMessage?workOrderId=" + id))["Link"]);
            // The requestor link carries the Cc as a query value with "@" encoded as %40.
            Assert.StartsWith("<a href=\"mailto:alice@helpdesk.test?cc=boss%40helpdesk.test", (string)Data(admin.GetJson("HelpDesk/BuildRequestorEmailMessage?workOrderId=" + id))["Link"]);
            Assert.True((bool)Data(admin.GetJson("HelpDesk/GetIncludeAttachmentsFlagFromTemplate?recipientType=Responder"))["ShouldIncludeAttachments"]);
        }

        [Fact]
        public void UsersAndAssetsAreLookedUpAndImagesFallBackToTheDefaults()
        {
            var admin = _server.SignedIn();
            // GetUser answers a list, and user 1 is its only entry. An unknown user answers
            // success false.
            var user = Data(admin.GetJson("HelpDesk/GetUser/1")).Single();
            Assert.Equal("Alice Archer", (string)user["FullName"]);
            Assert.Equal("Head Office", (string)user["Location"]);
            Assert.False((bool)admin.GetJson("HelpDesk/GetUser/999")["success"]);

            var asset = Data(admin.GetJson("HelpDesk/GetAssetInfo/1"));
            Assert.Equal("PC-0001", (string)asset["AssetTag"]);
            // Asset info for an id that does not exist still answers, echoing the id.
            Assert.Equal(9999, (int)Data(admin.GetJson("HelpDesk/GetAssetInfo/9999"))["Id"]);
            // The asset name comes back as a bare JSON string.
            Assert.Equal("Office printer", (string)Data(admin.PostJson("HelpDesk/GetAssetName", "assetId", "2")));

            foreach (var path in new[] { "HelpDesk/GetUserImage?userId=1", "HelpDesk/GetAssetImage?assetId=1" })
            {
                var image = admin.Get(path);
                Assert.Equal("image/jpeg", image.Content.Headers.ContentType.MediaType);
                // Both images are served as JPEG: the content type says so and the body starts
                // with the JPEG start-of-image bytes FF D8.
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, image.Content.ReadAsByteArrayAsync().Result.Take(2));
            }
        }

        /// <summary>
        /// Asks the server for a new DTO with the summary, lets the edit callback change it in
        /// place, then saves it with the added notes JSON. Returns the saved DTO from the save
        /// answer, locked to this client.
        /// </summary>
        internal static JToken NewSavedWorkOrder(TrackItClient client, string summary, Action<JToken> edit, string addedNotes = "[]")
        {
            var dto = Data(client.PostJson("HelpDesk/NewWorkOrder", "summary", summary));
            edit(dto);
            return Data(SaveWorkOrder(client, dto, addedNotes))["WorkOrderDTO"];
        }

        /// <summary>
        /// Posts the DTO as JSON text with no deleted or modified notes and asks for the notes
        /// back. It returns the raw answer so callers can check a failed save before reading the
        /// payload.
        /// </summary>
        internal static JObject SaveWorkOrder(TrackItClient client, JToken dto, string addedNotes)
        {
            return client.PostJson("HelpDesk/SaveWorkOrder", "workOrderDTO", dto.ToString(), "deletedNoteIds", "[]", "addedNotes", addedNotes, "modifiedNotes", "[]", "includeNotes", "true");
        }
    }
}
