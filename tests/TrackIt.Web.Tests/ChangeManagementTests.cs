/*
 * Checks the request-for-change endpoints against the seeded work orders 901 and 902, using 999 as
 * an id with no request. The tests sign in with the default account to open requests, render the
 * HTML preview, note, policy and PDF print, post information responses and approver changes, and
 * build mailto links for approvers. One sign-in as "tech" checks that changing an approver needs
 * authorization. Responses and approver changes stay on the shared server, so the checks are
 * written to hold across repeated runs.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TrackIt.Web.Tests
{
    /// <summary>
    /// Requests for change of the seeded work orders 901 and 902: opening, previews and print,
    /// responses to approvers and changes of approver.
    /// </summary>
    [Collection("web")]
    public class ChangeManagementTests
    {
        private readonly WebServerFixture _server;

        public ChangeManagementTests(WebServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void RequestsForChangeOpenPreviewAndPrintWithTheirPolicy()
        {
            var client = _server.SignedIn();
            var request = client.GetJson("ChangeManagement/OpenRequestForChange?id=901")["data"];
            Assert.Equal("Replace the core switch", (string)request["WorkOrderSummary"]);
            // Reviewer names are sorted before comparing because the order of the decisions is not
            // asserted.
            Assert.Equal(new[] { "Alice Archer", "Bob Baker" }, request["Decisions"].Select(d => (string)d["DecisionReviewerFullName"]).OrderBy(n => n));
            // An unknown id is refused with Web.ChangeManagement.004 when opened.
            Assert.Equal("Web.ChangeManagement.004", (string)client.GetJson("ChangeManagement/OpenRequestForChange?id=999")["errorCode"]);

            var preview = client.GetText("ChangeManagement/GetRequestForChangePreview?id=902");
            Assert.Contains("Upgrade the accounting software", preview);
            Assert.Contains("Software changes", preview);
            // The preview for an unknown id still renders a page titled with that number rather
            // than answering an error.
            Assert.Contains("Request for Change 999", client.GetText("ChangeManagement/GetRequestForChangePreview?id=999"));
            Assert.True((bool)client.GetJson("ChangeManagement/GetRequestForChangePreviewNote?id=901")["success"]);

            // The print answer is read as raw text, and finding the PDF media type in it is the
            // only check on its content.
            var print = client.Post("ChangeManagement/PrintRequestForChange", "ids", "[901,902]").Content.ReadAsStringAsync().Result;
            Assert.Contains("application/pdf", print);

            var policy = (string)client.GetJson("ChangeManagement/GetChangeManagementPolicyPreview?id=901")["data"]["preview"];
            Assert.Contains("Alice Archer, Bob Baker", policy);
            // The policy preview comes back HTML-encoded, starting with an escaped div. Approver
            // names are joined with ", ".
            Assert.StartsWith("&lt;div", policy);
            Assert.Equal("Web.ChangeManagement.003", (string)client.GetJson("ChangeManagement/GetChangeManagementPolicyPreview?id=999")["errorCode"]);
        }

        [Fact]
        public void ResponsesAreKeptAsNotesAndPendingDecisionsMoveToAnotherApprover()
        {
            var client = _server.SignedIn();
            // A new Guid makes the note text unique. Notes build up on decision 9011 over runs,
            // and this lets the check find the response posted now.
            var text = "Floors 2 and 3 " + Guid.NewGuid();
            var answered = client.PostJson("ChangeManagement/RespondToInformationRequest", "decisionId", "9011", "noteText", text)["data"];
            // The answer is the updated request, where the response shows up in the decision's
            // notes labelled "Information response".
            Assert.Contains("Information response", (string)answered["Decisions"].Single(d => (int)d["Id"] == 9011)["NotesAsString"]);
            Assert.Contains(text, (string)client.GetJson("ChangeManagement/OpenRequestForChange?id=901")["data"]["Decisions"].Single(d => (int)d["Id"] == 9011)["NotesAsString"]);

            var current = (int)client.GetJson("ChangeManagement/OpenRequestForChange?id=902")["data"]["Decisions"][0]["DecisionReviewerUserId"];
            // The reviewer is swapped between users 1 and 2 according to who holds decision 9021
            // now, so every run makes a real change. Example: current 1 gives other 2, and the
            // next run moves it back to 1.
            var other = current == 1 ? 2 : 1;
            var moved = client.PostJson("ChangeManagement/ChangeApprover", "decisionId", "9021", "userId", other.ToString())["data"];
            Assert.Equal(other, (int)moved["Decisions"][0]["DecisionReviewerUserId"]);
            Assert.Equal(other, (int)client.GetJson("ChangeManagement/OpenRequestForChange?id=902")["data"]["Decisions"][0]["DecisionReviewerUserId"]);

            // Decision 9012 is already decided, so its approver cannot change. The "tech" sign-in
            // is refused for lack of authorization.
            Assert.Contains("already made", (string)client.PostJson("ChangeManagement/ChangeApprover", "decisionId", "9012", "userId", "1")["errorMessage"]);
            Assert.Contains("not authorized", (string)_server.SignedIn("tech").PostJson("ChangeManagement/ChangeApprover", "decisionId", "9021", "userId", "1")["errorMessage"]);
        }

        [Fact]
        public void ApproverMessagesAreMailLinksToTheReviewers()
        {
            var client = _server.SignedIn();
            // For one decision, the server reports that a mailto link is available and builds it
            // with a subject for that reviewer.
            var one = client.PostJson("ChangeManagement/BuildApproverEmailMessage", "decisionId", "9011")["data"];
            Assert.True((bool)one["mailtoAvailable"]);
            Assert.Contains("mailto:alice@helpdesk.test?subject=", (string)one["linkToMessage"]);

            // The message for all approvers lists their addresses joined by ";" and carries the
            // percent-encoded work order summary, spaces as %20.
            var all = (string)client.PostJson("ChangeManagement/BuildApproversEmailMessage", "requestForChangeId", "901")["data"]["linkToMessage"];
            Assert.Contains("alice@helpdesk.test;bob@helpdesk.test", all);
            Assert.Contains("Replace%20the%20core%20switch", all);
            // A missing request answers Web.ChangeManagement.009.
            Assert.Equal("Web.ChangeManagement.009", (string)client.PostJson("ChangeManagement/BuildApproversEmailMessage", "requestForChangeId", "999")["errorCode"]);
        }
    }
}
