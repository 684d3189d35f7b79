/*
 * Drives the sign-in and sign-out endpoints of the shared running web server over HTTP, checking
 * the HTML pages and JSON answers. Each scenario takes new clients from the fixture. The refusal
 * checks rely on a new client not sharing the session of one already signed in. Open sessions live
 * on the server, so what one step leaves open affects the next sign-in.
 */
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TrackIt.Web.Tests
{
    /// <summary>
    /// xUnit gives every class in the "web" collection the same fixture instance and does not run
    /// those classes in parallel, so server state such as open sessions and moved files is seen by
    /// later tests.
    /// </summary>
    [Collection("web")]
    public class AccountTests
    {
        private readonly WebServerFixture _server;

        public AccountTests(WebServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void SignInPageAnswersTheDesktopOrMobileViewAndTheStartupErrorWhenItFails()
        {
            var client = _server.NewClient();
            // The desktop page is recognised by its password field and the mobile page by its
            // reference to the mobile UI metadata.
            Assert.Contains("name=\"password\"", client.GetText("Account/LogIn"));
            Assert.Contains("UIMetadataMobile", client.GetText("Account/LogIn?isMobile=true"));

            var fieldIds = Path.Combine(_server.WebRoot, "Content", "scripts", "UIMetadata", "UIFieldIdsInUseMobile.txt");
            // Moving the mobile field id list away makes the mobile sign-in page fail while it
            // loads. The page then shows an exceptionMessage element naming the missing file
            // instead of the form.
            File.Move(fieldIds, fieldIds + ".moved");
            try
            {
                var page = client.GetText("Account/LogIn?isMobile=true");
                Assert.Contains("id=\"exceptionMessage\"", page);
                Assert.Contains("UIFieldIdsInUseMobile.txt", page);
            }
            finally
            {
                // Restoring the file in finally keeps it in place even when an assertion above
                // throws, so later tests and other classes still get a working mobile page.
                File.Move(fieldIds + ".moved", fieldIds);
            }
        }

        [Fact]
        public void LogInAcceptsTheSeededTechnicianAndRefusesWrongOrMissingCredentials()
        {
            var first = _server.SignedIn("tech");
            // A signed-in client carries the ASP.NET session cookie for the server's base address.
            Assert.Contains(first.Cookies.GetCookies(_server.BaseAddress).Cast<Cookie>(), c => c.Name == "ASP.NET_SessionId");

            var second = _server.NewClient();
            // "tech" still has the session opened just above, so a sign-in from another client
            // with the flag false is refused and reports the session as already open, with the
            // holder's computer name.
            var refused = second.LogIn("tech", "trackit", false)["data"];
            Assert.True((bool)refused["isAlreadyLoggedIn"]);
            Assert.Equal("127.0.0.1", (string)refused["computerName"]);
            // With the flag true, the same credentials take the sign-in over and the answer
            // carries null data, the shape of a successful sign-in.
            Assert.Equal(JTokenType.Null, second.LogIn("tech", "trackit", true)["data"].Type);

            // A domain user counts only after a Windows credential check, which every sign-in fails here.
            var withDomainUser = second.PostJson("Account/LogIn", "userName", "desk", "password", "wrong", "domainUser", @"HELPDESK\desk",
                "closeExistingSession", "true", "rememberMe", "false");
            // Wrong, empty and domain-user credentials are checked with the session-takeover flag
            // set, so each failure reads as a credential failure (isAlreadyLoggedIn false) and not
            // as a conflict with the open session.
            foreach (var answer in new[] { second.LogIn("tech", "wrong", true), second.LogIn("", "", true), withDomainUser })
            {
                Assert.False((bool)answer["data"]["isAlreadyLoggedIn"]);
                Assert.StartsWith("The sign-in failed", (string)answer["data"]["errorMessage"]);
            }
        }

        [Fact]
        public void LogOutClosesTheSessionAndRedirectsToTheSignInPage()
        {
            var client = _server.SignedIn("tech");
            var answer = client.Get("Account/LogOut");
            // Sign-out answers 302 Found, and following its Location header lands on the sign-in
            // form.
            Assert.Equal(HttpStatusCode.Found, answer.StatusCode);
            Assert.Contains("name=\"password\"", client.GetText(answer.Headers.Location.OriginalString));

            // The closed session no longer counts as open, so signing in again needs no takeover.
            Assert.Equal(JTokenType.Null, _server.NewClient().LogIn("tech", "trackit", false)["data"].Type);
        }
    }
}
