/*
 * Exercises the main page and the JSON endpoints it calls, signing in through the shared fixture
 * and asserting on page text, JSON fields and the files the server writes under its web root:
 * error reports, outgoing mail as .eml files and stored attachments. Several of these tests change
 * state that outlives them, such as announcement check dates, grid layouts and preferences. The
 * announcement, grid and preference tests are written so that another run against the same server
 * still passes. A call with no user name signs in as "admin", the administrator the other checks
 * expect.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TrackIt.Web.Tests
{
    /// <summary>
    /// The main page and what it asks for: announcements, about box, e-mail, vendors, grid
    /// layouts and the technician's preferences.
    /// </summary>
    [Collection("web")]
    public class ApplicationTests
    {
        private readonly WebServerFixture _server;

        public ApplicationTests(WebServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void MainAndMobilePagesShowTheTechniciansEnvironmentOrSendToSignIn()
        {
            var anonymous = _server.NewClient();
            var main = anonymous.Get("Application/Main");
            Assert.Equal(HttpStatusCode.Found, main.StatusCode);
            Assert.Contains("name=\"password\"", anonymous.GetText(main.Headers.Location.ToString()));
            // An anonymous request for the mobile page is sent to sign-in with isMobile in the
            // query; the value's case is not relied on.
            Assert.Contains("isMobile=True", anonymous.Get("Application/Mobile").Headers.Location.ToString(), StringComparison.OrdinalIgnoreCase);

            var client = _server.SignedIn("tech");
            // The main page embeds the technician's environment as JSON text, so these checks
            // match exact serialized fragments. This technician is not an administrator and has no
            // authorized operations and no licensed items.
            var page = client.GetText("Application/Main");
            Assert.Contains("\"FullName\":\"Terry Tech\"", page);
            Assert.Contains("\"IsAdministrator\":false", page);
            Assert.Contains("\"AuthorizedOperations\":[]", page);
            Assert.Contains("\"LicensedItems\":[]", page);
            Assert.Contains("UserName: \"Terry Tech\"", client.GetText("Application/Mobile"));
        }

        [Fact]
        public void AnnouncementsListOnlyUnexpiredOnesAndFlagThemNewUntilChecked()
        {
            var client = _server.SignedIn();
            client.GetText("Application/Main");

            // With updateLastCheckDate=false the list is read without marking anything seen. So
            // the new count still equals the number of entries flagged New, and reading the count
            // a second time must not change it either.
            var listed = (JArray)client.GetJson("Application/GetAnnouncements?updateLastCheckDate=false")["data"];
            Assert.Single(listed);
            Assert.Contains("help desk", (string)listed[0]["Message"]);
            var newCount = (int)client.GetJson("Application/GetNewAnnouncementCount")["data"];
            Assert.Equal(listed.Count(a => (bool)a["New"]), newCount);
            Assert.Equal(newCount, (int)client.GetJson("Application/GetNewAnnouncementCount")["data"]);

            // The default call moves the technician's last check date forward, after which nothing
            // counts as new. On a repeated run the count is already 0 before this call, and the
            // earlier equality still holds.
            client.GetJson("Application/GetAnnouncements");
            Assert.Equal(0, (int)client.GetJson("Application/GetNewAnnouncementCount")["data"]);
            Assert.False((bool)client.GetJson("Application/GetAnnouncements")["data"][0]["New"]);
        }

        [Fact]
        public void AboutBoxAndSupportAnswerTheSessionUnlicensedAndTheErrorsAddress()
        {
            var client = _server.SignedIn();
            var info = client.GetJson("Application/GetSessionInfo")["data"];
            Assert.Equal("admin", (string)info["TechnicianLogin"]);
            // No license key is installed, so both licensed client counts read 0.
            Assert.Equal(JTokenType.Null, info["LicenseKey"].Type);
            Assert.Equal(0, (int)info["LicensedClients"]);
            Assert.Equal(0, (int)info["LicensedConcurrentClients"]);
            Assert.Equal("TrackIt.db", (string)info["DatabaseName"]);
            Assert.Contains(DateTime.Now.Year.ToString(), client.GetText("Application/GetCopyrightMessage"));
            // Asking for this date label formatting answers 404 Not Found.
            Assert.Equal(HttpStatusCode.NotFound, client.Get("Application/FormatDateFieldLabel?metadataId=7301&encode=false").StatusCode);

            // The error report is stored as App_Data/Logs/ErrorReports/<errorId>.txt, and the
            // answered support URL ends with that id. Finding "x</b>" in the file shows that the
            // markup in the message is written as sent, not HTML-encoded.
            var url = client.PostJson("Application/GetSupportWebSiteURL", "errorId", "err-42", "exceptionType", "TypeError",
                "message", "<b>x</b> is undefined", "stackTrace", "at f()")["data"]["ErrorUrl"];
            Assert.EndsWith("error=err-42", (string)url);
            Assert.Contains("x</b> is undefined", File.ReadAllText(Path.Combine(_server.WebRoot, "App_Data", "Logs", "ErrorReports", "err-42.txt")));
        }

        [Fact]
        public void SendEmailDeliversToEveryRecipientWithItsAttachmentsAndRefusesNone()
        {
            var client = _server.SignedIn();
            // A vendor e-mail is built from purchase order 401. The order is opened only to get
            // its Guid for NewVendorEmail and is unlocked straight away, so it is not left locked
            // for other tests.
            var order = (string)client.PostJson("Purchasing/OpenPurchaseOrder", "id", "401")["data"]["Guid"];
            var email = (JObject)client.PostJson("Purchasing/NewVendorEmail", "id", "401", "vendorName", "", "guid", order)["data"];
            client.PostJson("Purchasing/UnlockPurchaseOrder", "guid", order);
            var guid = (string)email["Guid"];
            // The mail folder keeps messages from every run and test, so the Guid in the subject
            // is what lets Single below pick out exactly this message.
            var subject = "Printer " + guid;
            // Recipients go in separated by "; " and come out in the To header separated by ", ".
            email["ToAddress"] = "one@example.test; two@example.test";
            email["Subject"] = subject;
            email["BodyText"] = "The printer is fixed.";

            var sent = client.PostJson("Application/SendEmail", "emailDTO", email.ToString());
            Assert.True((bool)sent["success"], sent.ToString());
            var mail = File.ReadAllText(Directory.GetFiles(Path.Combine(_server.WebRoot, "App_Data", "Mail"), "*.eml")
                .Single(f => File.ReadAllText(f).Contains(subject)));
            Assert.Contains("To: one@example.test, two@example.test", mail);
            Assert.Contains("filename=PO.pdf", mail);
            // The body is base64-encoded in the .eml file, so the check compares against the
            // base64 of its UTF-8 bytes rather than the plain text.
            Assert.Contains(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("The printer is fixed.")), mail);

            // The same DTO with no recipient is refused with error Web.Application.004 instead of
            // being sent.
            email["ToAddress"] = "";
            var refused = client.PostJson("Application/SendEmail", "emailDTO", email.ToString());
            Assert.Equal("Web.Application.004", (string)refused["errorCode"]);
            Assert.Contains("no recipient", (string)refused["errorMessage"]);

            Assert.True((bool)client.PostJson("Application/UnlockEmail", "guid", guid)["success"]);
            // Unlocking the e-mail removes its stored files: no file or folder whose name contains
            // the e-mail's Guid remains under App_Data/Files, PO.pdf included.
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(_server.WebRoot, "App_Data", "Files"), "*" + guid + "*", SearchOption.AllDirectories));
        }

        [Fact]
        public void GetVendorAnswersTheVendorByNameAndAnErrorForAnUnknownName()
        {
            var client = _server.SignedIn();
            // The lookup ignores case. A lower-case, URL-encoded name returns the vendor with its
            // stored capitalisation.
            var vendor = client.GetJson("Administration/GetVendor?name=bluegate%20computers")["data"];
            Assert.Equal("Bluegate Computers", (string)vendor["Name"]);
            Assert.Equal("orders@bluegate.test", (string)vendor["EmailAddress"]);

            var unknown = client.GetJson("Administration/GetVendor?name=Nobody");
            Assert.Equal("Web.Administration.001", (string)unknown["errorCode"]);
            Assert.EndsWith("Vendor Nobody does not exist.", (string)unknown["errorMessage"]);
        }

        [Fact]
        public void GridStateMakesOneLocalCopyOfADefaultViewThatClearStateDrops()
        {
            var client = _server.SignedIn("tech");
            // The first SetState on this default view makes the technician's local copy, and the
            // second overwrites it. Empty state is refused with Web.Grid.001.
            Assert.True((bool)client.PostJson("Grid/SetState", "id", "WebGrid.11", "state", "{\"columns\":[1,2]}")["success"]);
            Assert.True((bool)client.PostJson("Grid/SetState", "id", "WebGrid.11", "state", "{\"columns\":[2]}")["success"]);
            Assert.Equal("Web.Grid.001", (string)client.PostJson("Grid/SetState", "id", "WebGrid.11", "state", "")["errorCode"]);

            Assert.True((bool)client.PostJson("Grid/ClearState", "id", "WebGrid.11")["success"]);
            // After one ClearState there is no local copy left, so a second clear answers
            // Web.Grid.002. This also leaves the grid as it was before the test, so another run
            // starts from the default view again.
            Assert.Equal("Web.Grid.002", (string)client.PostJson("Grid/ClearState", "id", "WebGrid.11")["errorCode"]);
            // An unknown grid id is refused with the same code as empty state.
            Assert.Equal("Web.Grid.001", (string)client.PostJson("Grid/SetState", "id", "WebGrid.999", "state", "{}")["errorCode"]);
        }

        [Fact]
        public void PreferencesAreKeptForTheNextSignIn()
        {
            var client = _server.SignedIn("tech");
            // The module is picked to differ from the current default, so the save always changes
            // the stored value, even when earlier runs already stored one of the two.
            var module = client.GetText("Application/Main").Contains("\"defaultModuleId\":\"Library\"") ? "Purchasing" : "Library";
            Assert.True((bool)client.PostJson("UserPreferences/SetDefaultModule", "module", module)["success"]);
            Assert.True((bool)client.PostJson("UserPreferences/SetStretchImage", "stretchImage", "true")["success"]);
            Assert.True((bool)client.PostJson("UserPreferences/SetActiveHardwareTreeView", "assetType", "Computer", "viewId", "4")["success"]);
            Assert.True((bool)client.PostJson("UserPreferences/SetActiveGridView", "key", "WebGrid.HelpDesk", "name", "WebGrid.5")["success"]);
            // A grid key that does not exist is refused with Web.UserPreferences.001.
            Assert.Equal("Web.UserPreferences.001", (string)client.PostJson("UserPreferences/SetActiveGridView", "key", "WebGrid.None", "name", "x")["errorCode"]);

            // A fresh sign-in must read the preferences back from storage. The embedded JSON has
            // to match exactly, field order and the untouched newWorkOrderNotePanelCollapsed false
            // included.
            var page = _server.SignedIn("tech").GetText("Application/Main");
            Assert.Contains("\"UserPreferences\":{\"defaultModuleId\":\"" + module + "\",\"newWorkOrderNotePanelCollapsed\":false,\"stretchImage\":true}", page);
        }
    }
}
