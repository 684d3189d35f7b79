using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TrackIt.Web.Tests
{
    /// <summary>
    /// A browser as the client is one: its own cookies, sending the requests the client sends.
    /// </summary>
    public sealed class TrackItClient
    {
        private readonly HttpClient _http;

        public TrackItClient(Uri baseAddress)
        {
            Cookies = new CookieContainer();
            _http = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = false })
            {
                BaseAddress = baseAddress,
                Timeout = TimeSpan.FromMinutes(2),
            };
        }

        public CookieContainer Cookies { get; private set; }

        public JObject LogIn(string userName, string password, bool closeExistingSession)
        {
            return PostJson("Account/LogIn", "userName", userName, "password", password,
                "closeExistingSession", closeExistingSession ? "true" : "false", "rememberMe", "false");
        }

        public HttpResponseMessage Get(string path)
        {
            return _http.GetAsync(path).Result;
        }

        public string GetText(string path)
        {
            return Get(path).Content.ReadAsStringAsync().Result;
        }

        public JObject GetJson(string path)
        {
            return JObject.Parse(GetText(path));
        }

        /// <summary>
        /// Posts the form made of name, value, name, value... and reads the JSON answer.
        /// </summary>
        public JObject PostJson(string path, params string[] nameValues)
        {
            return JObject.Parse(Post(path, nameValues).Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// Gives the data of a successful answer; fails the test on an error answer.
        /// </summary>
        internal static JToken Data(JObject answer)
        {
            Assert.True((bool)answer["success"], (string)answer["errorMessage"]);
            return answer["data"];
        }

        public HttpResponseMessage Post(string path, params string[] nameValues)
        {
            var form = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                form.Add(new KeyValuePair<string, string>(nameValues[i], nameValues[i + 1]));
            }
            return _http.PostAsync(path, new FormUrlEncodedContent(form)).Result;
        }
    }
}
