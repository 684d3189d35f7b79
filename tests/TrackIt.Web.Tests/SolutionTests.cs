/*
 * Exercises the knowledge-base endpoints. Topics are built into a tree, opened with locks,
 * renamed, moved and deleted. Solutions under them are saved, locked, previewed, printed, inserted
 * into work orders, deleted and switched between public and private. Topics are handled by their
 * tree ids, which are negative, while a topic's database row is keyed by the positive value.
 * NewSolution releases the solution it saves, so a test that wants one locked opens it itself, and
 * locks taken through the tech client are released before the test ends.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TrackIt.Web.Tests
{
    /// <summary>
    /// The knowledge base: topics in a tree and the solutions filed under them.
    /// </summary>
    [Collection("web")]
    public class SolutionTests
    {
        private readonly WebServerFixture _server;

        public SolutionTests(WebServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Saves a new topic under the parent (0 for the root); gives its tree id (negative).
        /// </summary>
        private static int NewTopic(TrackItClient client, string name, int parentId = 0)
        {
            // Id 0 asks for a new topic, and the id read back from data is the tree id. A failed
            // save stops the test with the whole answer as its message.
            var saved = client.PostJson("Solution/SaveTopic", "id", "0", "parentId", parentId.ToString(), "name", name);
            Assert.True((bool)saved["success"], saved.ToString());
            return (int)saved["data"]["Id"];
        }

        /// <summary>
        /// Saves a new solution under the topic and lets go of it; gives its id.
        /// </summary>
        private static int NewSolution(TrackItClient client, int topicId, string summary, string description = "Steps")
        {
            // NewSolution prepares an editing session and gives its guid. SaveSolution with id 0
            // and that guid stores the solution, and UnlockSolution with the same guid releases
            // it.
            var guid = (string)client.PostJson("Solution/NewSolution", "topicId", topicId.ToString(), "summary", summary, "description", description)["data"]["Guid"];
            var saved = client.PostJson("Solution/SaveSolution", "guid", guid, "id", "0", "topicId", topicId.ToString(),
                "summary", summary, "description", description, "isPrivate", "false");
            Assert.True((bool)saved["success"], saved.ToString());
            // The new id sits under a lower-case id key here, unlike the Id that SaveTopic
            // returns.
            int id = (int)saved["data"]["id"];
            client.GetJson("Solution/UnlockSolution?id=" + id + "&guid=" + guid);
            return id;
        }

        private static JArray Children(TrackItClient client, int topicId)
        {
            // With includeSolutions=true the list holds the topic's solutions as well as its
            // subtopics. The tests read each node's id, name, type and isprivate fields.
            return (JArray)client.GetJson("Solution/GetChildren?includeSolutions=true&topicId=" + topicId)["data"];
        }

        [Fact]
        public void TopicsAreSavedOpenedLockedRenamedMovedAndDeletedWithTheirSolutions()
        {
            var admin = _server.SignedIn();
            // NewTopic only supplies defaults. The tree built below is Hardware > Printers, with
            // the solution under Printers, and Software at the root.
            Assert.Equal("New Topic", (string)admin.GetJson("Solution/NewTopic?parentId=0")["data"]["Name"]);
            int hardware = NewTopic(admin, "Hardware");
            int printers = NewTopic(admin, "Printers", hardware);
            int software = NewTopic(admin, "Software");
            int solution = NewSolution(admin, printers, "Paper jam");
            Assert.Contains(Children(admin, 0), n => (int)n["id"] == hardware && (string)n["type"] == "t");
            Assert.Equal(new[] { printers }, Children(admin, hardware).Select(n => (int)n["id"]));
            Assert.Equal(new[] { solution }, Children(admin, printers).Select(n => (int)n["id"]));

            // The administrator's open locks Printers. The tech's open of the same topic does not
            // lock it and names the holder.
            var opened = admin.GetJson("Solution/OpenTopic?id=" + printers)["data"];
            Assert.True((bool)opened["WasLocked"]);
            Assert.Equal("Hardware", (string)opened["ParentDisplayName"]);
            var seen = _server.SignedIn("tech").GetJson("Solution/OpenTopic?id=" + printers)["data"];
            Assert.False((bool)seen["WasLocked"]);
            Assert.Equal("Administrator", (string)seen["LockedBy"]);

            // Renaming keeps the parent, so the parent path stays /0/ followed by Hardware's tree
            // id, for example /0/-7 if that id is -7.
            var renamed = admin.PostJson("Solution/SaveTopic", "id", printers.ToString(), "parentId", hardware.ToString(), "name", "Laser Printers")["data"];
            Assert.Equal("/0/" + hardware, (string)renamed["ParentNodePath"]);
            using (var db = new SqliteConnection("Data Source=" + Path.Combine(_server.WebRoot, "App_Data", "TrackIt.db")))
            using (var command = new SqliteCommand("SELECT Data FROM KnowledgeBaseType WHERE Id = @id", db))
            {
                db.Open();
                // The row is looked up by the negated tree id. Printers is under Hardware, which
                // is under the root, and its NestingLevel is 2.
                command.Parameters.AddWithValue("@id", -printers);
                Assert.Equal(2, (int)JObject.Parse((string)command.ExecuteScalar())["NestingLevel"]);
            }
            // Software moves under Hardware. Moving Hardware under its own subtopic Printers would
            // make a cycle, so it is refused with a message about subtopics.
            var moved = admin.PostJson("Solution/SaveTopic", "id", software.ToString(), "parentId", hardware.ToString(), "name", "Software")["data"];
            Assert.Equal("Hardware", (string)moved["ParentDisplayName"]);
            var cycle = admin.PostJson("Solution/SaveTopic", "id", hardware.ToString(), "parentId", printers.ToString(), "name", "Hardware");
            Assert.False((bool)cycle["success"]);
            Assert.Contains("subtopics", (string)cycle["errorMessage"]);
            // Each of the three topics is released, and each unlock must report success.
            foreach (var id in new[] { hardware, printers, software })
            {
                Assert.True((bool)admin.GetJson("Solution/UnlockTopic?id=" + id)["success"]);
            }
            // Hardware now holds the renamed Printers and the moved Software, in the order
            // asserted.
            Assert.Equal(new[] { "Laser Printers", "Software" }, Children(admin, hardware).Select(n => (string)n["name"]));

            // Deleting Printers reports its positive id to refresh and removes the solution filed
            // under it. Hardware is left with Software alone.
            var deleted = admin.GetJson("Solution/DeleteTopic?id=" + printers)["data"];
            Assert.Equal(new[] { -printers }, deleted["RefreshIds"].Select(i => (int)i));
            Assert.False((bool)admin.GetJson("Solution/OpenSolution?id=" + solution)["success"]);
            Assert.Equal(new[] { software }, Children(admin, hardware).Select(n => (int)n["id"]));
        }

        [Fact]
        public void TopicHeldByAnotherTechnicianKeepsItsTreeFromDeletion()
        {
            var admin = _server.SignedIn();
            int top = NewTopic(admin, "Network");
            int below = NewTopic(admin, "Wireless", top);
            var tech = _server.SignedIn("tech");
            // The tech opens and holds the subtopic Wireless.
            tech.GetJson("Solution/OpenTopic?id=" + below);

            // The administrator's delete of Network does not go ahead, and the answer is flagged
            // ClientDataOld. Both topics are still there afterwards, and Network can even be
            // opened and locked again.
            Assert.True((bool)admin.GetJson("Solution/DeleteTopic?id=" + top)["data"]["ClientDataOld"]);
            Assert.EndsWith("not authorized to perform this operation.", (string)tech.GetJson("Solution/DeleteTopic?id=" + top)["errorMessage"]);
            Assert.True((bool)admin.GetJson("Solution/OpenTopic?id=" + top)["data"]["WasLocked"]);
            Assert.Equal(new[] { below }, Children(admin, top).Select(n => (int)n["id"]));
            // Deleting Wireless directly reports it as locked and names the tech as the holder.
            var held = admin.GetJson("Solution/DeleteTopic?id=" + below)["data"];
            Assert.True((bool)held["Locked"]);
            Assert.Equal("Terry Tech", (string)held["LockedBy"]);
            // Releases Wireless so that the tech's lock does not outlast the test.
            tech.GetJson("Solution/UnlockTopic?id=" + below);
        }

        [Fact]
        public void SolutionsAreSavedOpenedLockedPreviewedPrintedInsertedAndDeleted()
        {
            var admin = _server.SignedIn();
            int topic = NewTopic(admin, "Printing");
            // An empty workOrderId is accepted, and the prepared solution shows its topic's name
            // and is editable. It is never saved, so it does not appear under the topic later.
            var fresh = admin.PostJson("Solution/NewSolution", "topicId", topic.ToString(), "summary", "Toner", "description", "Shake it", "workOrderId", "")["data"];
            Assert.Equal("Printing", (string)fresh["TopicDisplayName"]);
            Assert.False((bool)fresh["IsReadOnly"]);
            // The description mixes allowed markup with a script tag for the preview check below.
            int id = NewSolution(admin, topic, "Toner low", "Shake the <b>cartridge</b><script>alert(1)</script>");
            int other = NewSolution(admin, topic, "Streaks");

            var tech = _server.SignedIn("tech");
            // The administrator's open locks the solution. The tech's open is read-only and names
            // the administrator, and the tech's delete returns the holder instead of deleting.
            var held = admin.GetJson("Solution/OpenSolution?id=" + id)["data"];
            Assert.True((bool)held["WasLocked"]);
            var seen = tech.GetJson("Solution/OpenSolution?id=" + id)["data"];
            Assert.Equal("Administrator", (string)seen["LockedBy"]);
            Assert.True((bool)seen["IsReadOnly"]);
            Assert.Equal("Administrator", (string)tech.GetJson("Solution/DeleteSolution?id=" + id)["data"]["lockedBy"]);

            // Saving with the lock's guid returns the solution's tree path: the root, the topic's
            // tree id, then s- and the solution id.
            var edited = admin.PostJson("Solution/SaveSolution", "guid", (string)held["Guid"], "id", id.ToString(), "topicId", topic.ToString(),
                "summary", "Toner is low", "description", "Shake the <b>cartridge</b><script>alert(1)</script>", "isPrivate", "false");
            Assert.Equal("/0/" + topic + "/s-" + id, (string)edited["data"]["value"]);
            admin.GetJson("Solution/UnlockSolution?id=" + id + "&guid=" + held["Guid"]);
            // lockSolution=false lets the tech read the saved summary without taking the lock.
            var reread = tech.GetJson("Solution/OpenSolution?id=" + id + "&lockSolution=false")["data"];
            Assert.Equal("Toner is low", (string)reread["Summary"]);

            // The preview keeps the <b> markup of the description but drops the script tag.
            var preview = admin.GetText("Solution/GetPreview?id=" + id);
            Assert.Contains("Toner is low", preview);
            Assert.Contains("<b>cartridge</b>", preview);
            Assert.DoesNotContain("<script>", preview);
            var page = admin.GetText("Solution/PrintSolution?id=" + id);
            // The regex captures the base64 payload up to the next quote, and the decoded PDF
            // holds a selection with just this id.
            var pdf = Encoding.ASCII.GetString(Convert.FromBase64String(Regex.Match(page, "base64,([^\"]*)").Groups[1].Value));
            Assert.Contains("in [" + id + "]", pdf);
            // The solution is inserted into work order 0 with a fresh guid, and the returned
            // description carries the solution's text.
            var inserted = admin.GetJson("Solution/InsertSolution?solutionId=" + id + "&workOrderId=0&workOrderGuid=" + Guid.NewGuid())["data"];
            Assert.Contains("cartridge", (string)inserted["Description"]);

            // The summary gets a new guid so that no earlier run can have left a node of that
            // name. Topic 0, the root, and topic 999999 are both refused as unknown, and nothing
            // with that summary appears at the root.
            var nowhere = "Nowhere " + Guid.NewGuid();
            foreach (var unknownTopic in new[] { "0", "999999" })
            {
                var refused = admin.PostJson("Solution/SaveSolution", "guid", Guid.NewGuid().ToString(), "id", "0", "topicId", unknownTopic, "summary", nowhere, "description", "", "isPrivate", "false");
                Assert.EndsWith("Topic " + unknownTopic + " does not exist.", (string)refused["errorMessage"]);
            }
            Assert.DoesNotContain(Children(admin, 0), n => (string)n["name"] == nowhere);
            Assert.EndsWith("Topic 999999 does not exist.", (string)admin.GetJson("Solution/SetSolutionStateForTopic?state=Public&id=999999")["errorMessage"]);
            // The other solution is not held, so its delete returns a null lockedBy. Only the
            // edited solution then stays under the topic.
            Assert.Equal(JTokenType.Null, admin.GetJson("Solution/DeleteSolution?id=" + other)["data"]["lockedBy"].Type);
            Assert.Equal(new[] { id }, Children(admin, topic).Select(n => (int)n["id"]));
        }

        [Fact]
        public void StateChangesSkipSolutionsAnotherTechnicianHolds()
        {
            var admin = _server.SignedIn();
            int topic = NewTopic(admin, "Accounts");
            int below = NewTopic(admin, "Passwords", topic);
            int first = NewSolution(admin, topic, "Unlock account");
            int second = NewSolution(admin, below, "Reset password");
            var tech = _server.SignedIn("tech");
            // The tech opens and holds the second solution, which sits in the subtopic.
            tech.GetJson("Solution/OpenSolution?id=" + second);

            // Setting one solution's state names the holder when the solution is held, and returns
            // a null lockedBy otherwise. The first solution is then private.
            Assert.Equal("Terry Tech", (string)admin.GetJson("Solution/SetSingleSolutionState?state=Private&id=" + second)["data"]["lockedBy"]);
            Assert.Equal(JTokenType.Null, admin.GetJson("Solution/SetSingleSolutionState?state=Private&id=" + first)["data"]["lockedBy"].Type);
            Assert.True((bool)Children(admin, topic).Single(n => (int)n["id"] == first)["isprivate"]);

            // The topic-wide change to public reports AllSucceeded false because of the held
            // solution, yet it still makes the first solution public.
            Assert.False((bool)admin.GetJson("Solution/SetSolutionStateForTopic?state=Public&id=" + topic)["data"]["AllSucceeded"]);
            Assert.False((bool)Children(admin, topic).Single(n => (int)n["id"] == first)["isprivate"]);
            // The unlock is sent with a new guid, and the full success of the next topic-wide
            // change shows that it released the solution.
            tech.GetJson("Solution/UnlockSolution?id=" + second + "&guid=" + Guid.NewGuid());
            // With nothing held, the change to private also reaches the solution in the subtopic.
            Assert.True((bool)admin.GetJson("Solution/SetSolutionStateForTopic?state=Private&id=" + topic)["data"]["AllSucceeded"]);
            Assert.True((bool)Children(admin, below).Single()["isprivate"]);
        }
    }
}
