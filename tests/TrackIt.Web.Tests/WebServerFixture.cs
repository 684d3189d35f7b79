/*
 * Starts the program as a child process running start.sh on a test port, then polls the log-in
 * page until it answers with a success status, so tests begin only once the server is up. xUnit
 * creates one fixture for the whole "web" collection, so its test classes share this one server.
 * Parallel test runs are turned off for the assembly, so those tests use the server one at a time.
 * Dispose sends SIGTERM to the script's process and waits for it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TrackIt.Web.Tests
{
    /// <summary>
    /// Starts the program with the README's start script on a port of its own for the tests of
    /// the "web" collection, and stops it after them.
    /// </summary>
    public sealed class WebServerFixture : IDisposable
    {
        private readonly Process _server;

        public WebServerFixture()
        {
            RepositoryRoot = FindRepositoryRoot();
            int port = int.Parse(Environment.GetEnvironmentVariable("TRACKIT_TEST_PORT") ?? "18080");
            BaseAddress = new Uri("http://127.0.0.1:" + port + "/");
            _server = Process.Start(new ProcessStartInfo("bash", "start.sh " + port)
            {
                WorkingDirectory = RepositoryRoot,
                UseShellExecute = false,
            });
            using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) })
            {
                var deadline = DateTime.Now.AddMinutes(3);
                while (true)
                {
                    // A refused connection while the server is still starting surfaces from Result
                    // as an AggregateException and is ignored, so the loop polls again; a
                    // non-success status also retries.
                    try
                    {
                        if (client.GetAsync(new Uri(BaseAddress, "Account/LogIn")).Result.IsSuccessStatusCode)
                        {
                            break;
                        }
                    }
                    catch (AggregateException)
                    {
                    }
                    // Gives up after three minutes, or at once if the start script's process has
                    // ended.
                    if (DateTime.Now > deadline || _server.HasExited)
                    {
                        throw new InvalidOperationException("The program did not start.");
                    }
                    Thread.Sleep(1000);
                }
            }
        }

        public Uri BaseAddress { get; private set; }

        public string RepositoryRoot { get; private set; }

        public string WebRoot
        {
            get { return Path.Combine(RepositoryRoot, "src"); }
        }

        /// <summary>
        /// Gets a new client with its own cookies, signed in as nobody.
        /// </summary>
        public TrackItClient NewClient()
        {
            return new TrackItClient(BaseAddress);
        }

        /// <summary>
        /// Gets a client signed in as the technician, closing a session the technician had open.
        /// </summary>
        public TrackItClient SignedIn(string login = "admin", string password = "trackit")
        {
            var client = NewClient();
            var answer = client.LogIn(login, password, true);
            // Sign-in counts as done only when the answer's data is null; otherwise the whole
            // answer becomes the failure message.
            Assert.True(answer["data"].Type == Newtonsoft.Json.Linq.JTokenType.Null, answer.ToString());
            return client;
        }

        public void Dispose()
        {
            if (!_server.HasExited)
            {
                // Waits for the kill command itself, then up to 30000 ms for the server process to
                // end.
                Process.Start("kill", "-TERM " + _server.Id).WaitForExit();
                _server.WaitForExit(30000);
            }
        }

        private static string FindRepositoryRoot()
        {
            var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Climbs from the test binaries' folder until one holds start.sh; past the file-system
            // root Parent is null, and the next check throws.
            while (!File.Exists(Path.Combine(folder.FullName, "start.sh")))
            {
                folder = folder.Parent;
            }
            return folder.FullName;
        }
    }

    [CollectionDefinition("web")]
    public class WebCollection : ICollectionFixture<WebServerFixture>
    {
    }
}
