/*
 * Assigns and revokes licences of title 401 through the SoftwareLicensing endpoints. It checks how
 * seats are counted, which inputs are refused, and how a lock on the title held by another
 * technician stops both actions. The tests share one server, so they start by revoking the assets
 * they assign. Assign and Revoke always use title 401, and Done accepts only an answer with
 * success and no data.
 */
using System.IO;
using Mono.Data.Sqlite;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TrackIt.Web.Tests
{
    /// <summary>
    /// Licences of the seeded title 401 ("Finance Reporting", installed on assets 401 and 402):
    /// licence 402 has two seats, licence 403 one.
    /// </summary>
    [Collection("web")]
    public class SoftwareLicensingTests
    {
        private readonly WebServerFixture _server;

        public SoftwareLicensingTests(WebServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void AssignLicenseTakesSeatsThatStayTakenUntilTheAssetMovesOrIsRevoked()
        {
            var admin = _server.SignedIn();
            // Revoking both assets first leaves the seats of licences 402 and 403 free, whatever
            // earlier tests did.
            Revoke(admin, "401");
            Revoke(admin, "402");

            // Asset 401 takes the single seat of licence 403, so asset 402 cannot have it.
            Done(Assign(admin, "401", "403"));
            var full = Assign(admin, "402", "403");
            Assert.Contains("Licence 403 has no seat left for asset 402.", (string)full["errorMessage"]);

            // Asset 402 takes one of licence 402's two seats, and moving asset 401 to licence 402
            // fills the other. That move frees licence 403, which asset 402 then moves to, freeing
            // a seat of licence 402 again.
            Done(Assign(admin, "402", "402"));
            Done(Assign(admin, "401", "402"));
            Done(Assign(admin, "402", "403"));

            // Asset 2 does not have the title installed, so it is refused with code
            // Web.SoftwareLicensing.001. Licence 402 asked for under title 501 is refused because
            // it belongs to another title.
            var notInstalled = Assign(admin, "2", "403");
            Assert.Equal("Web.SoftwareLicensing.001", (string)notInstalled["errorCode"]);
            Assert.Contains("Licence 402 is not a licence of the title Office Suite.",
                (string)admin.PostJson("SoftwareLicensing/AssignLicense", "assetId", "1", "titleId", "501", "licenseId", "402")["errorMessage"]);
        }

        [Fact]
        public void RevokeLicenseFreesTheSeatAndAnUnassignedAssetIsLeftAsItIs()
        {
            var admin = _server.SignedIn();
            Revoke(admin, "401");
            Revoke(admin, "402");
            Done(Assign(admin, "401", "403"));

            // Revoking frees licence 403's seat. A second revoke of an asset with nothing assigned
            // still succeeds, and asset 402 can then take the freed seat.
            Done(Revoke(admin, "401"));
            Done(Revoke(admin, "401"));
            Done(Assign(admin, "402", "403"));
        }

        [Fact]
        public void ATitleAnotherTechnicianHoldsIsNotChangedAndTheHolderIsNamed()
        {
            var admin = _server.SignedIn();
            Done(Revoke(admin, "402"));
            var tech = _server.SignedIn("tech");
            // Failed requests, and the tech's refused one, leave the title to the next technician.
            Assert.False((bool)Assign(admin, "401", "999")["success"]);
            Assert.False((bool)Revoke(admin, "999")["success"]);
            Assert.Contains("You are not authorized", (string)Revoke(tech, "401")["errorMessage"]);
            Assert.Contains("You are not authorized", (string)Assign(tech, "401", "402")["errorMessage"]);

            // Terry Tech holds the title through the database, as a row like those of the seed.
            using (var db = new SqliteConnection("Data Source=" + Path.Combine(_server.WebRoot, "App_Data", "TrackIt.db")))
            using (var command = db.CreateCommand())
            {
                db.Open();
                // The lock row names technician 2, so the administrator's assign and revoke are
                // both turned down with a message inside data that names the holder. The row is
                // deleted before the block ends so that the final revoke can succeed.
                command.CommandText = "INSERT INTO [EntityLock] (Id, Data) VALUES (990401, '{\"Id\":990401,\"EntityName\":\"SoftwareTitle\",\"EntityId\":401,\"TechnicianId\":2,\"TechnicianName\":\"Terry Tech\"}')";
                command.ExecuteNonQuery();
                Assert.Equal("The software title is open for editing by Terry Tech, so the licence was not assigned.",
                    (string)Assign(admin, "401", "402")["data"]["errorMessage"]);
                Assert.Equal("The software title is open for editing by Terry Tech, so the licence was not revoked.",
                    (string)Revoke(admin, "401")["data"]["errorMessage"]);
                command.CommandText = "DELETE FROM [EntityLock] WHERE Id = 990401";
                command.ExecuteNonQuery();
            }
            Done(Revoke(admin, "401"));
        }

        /// <summary>
        /// Passes only when success is true and data is null. An answer that carries an
        /// errorMessage inside data, as a held title gives, does not count as done.
        /// </summary>
        private static void Done(JObject answer)
        {
            Assert.True((bool)answer["success"], answer.ToString());
            Assert.Equal(JTokenType.Null, answer["data"].Type);
        }

        private static JObject Assign(TrackItClient client, string assetId, string licenseId)
        {
            return client.PostJson("SoftwareLicensing/AssignLicense", "assetId", assetId, "titleId", "401", "licenseId", licenseId);
        }

        private static JObject Revoke(TrackItClient client, string assetId)
        {
            return client.PostJson("SoftwareLicensing/RevokeLicense", "assetId", assetId, "titleId", "401");
        }
    }
}
