/*
 * Starts the site once for all tests by running start.sh on a free loopback port and polling the
 * feed until it answers, and stops it when xUnit disposes the shared fixture. Visitor acts as one
 * browser against that site, with its own cookie jar; it builds form posts from name and value
 * pairs and reads fields out of JSON answers with a regular expression. Tests get signed-in users
 * from SignedUp and reuse their tokens in later paths.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace DTweet.Tests
{
    /// <summary>
    /// The site started as the README starts it (start.sh: nginx and fastcgi-mono-server4) on a free port.
    /// </summary>
    public sealed class Site : IDisposable
    {
        private readonly Process _process;
        public readonly Uri Address;

        public Site()
        {
            // Climbs parent folders from the test output folder until one holds start.sh, which
            // then serves as the script's working directory.
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "start.sh"))) root = Path.GetDirectoryName(root);

            // Binding to port 0 lets the system pick a free port; the listener is stopped again so
            // start.sh can take that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Address = new Uri("http://127.0.0.1:" + port + "/");

            _process = Process.Start(new ProcessStartInfo("bash", "start.sh " + port)
            {
                WorkingDirectory = root, UseShellExecute = false, RedirectStandardOutput = true
            });
            var visitor = new Visitor(this);
            // A refused connection surfaces from .Result as AggregateException and counts as not
            // ready. After the attempt with i = 121 fails the loop gives up, about 60 seconds in
            // (121 sleeps of 500 ms).
            for (int i = 0; ; i++)
            {
                try { if (visitor.Get("feed").StatusCode == HttpStatusCode.OK) break; }
                catch (AggregateException) { }
                if (i > 120) throw new InvalidOperationException("The site did not start on " + Address);
                Thread.Sleep(500);
            }
        }

        public void Dispose()
        {
            // Sends SIGTERM to the bash process through kill, waits for kill itself, then gives
            // the script up to 10 seconds to exit.
            Process.Start("kill", "-TERM " + _process.Id).WaitForExit();
            _process.WaitForExit(10000);
        }
    }

    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<Site>
    {
    }

    /// <summary>
    /// One browser: its own cookie jar, no automatic redirects.
    /// </summary>
    public class Visitor
    {
        private readonly Site _site;
        public readonly CookieContainer Cookies = new CookieContainer();
        private readonly HttpClient _client;
        public string Token;

        public Visitor(Site site)
        {
            _site = site;
            // Redirects are not followed, so a test sees the redirect status itself; the cookie
            // jar carries the visitor's session across calls.
            _client = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = false });
            _client.DefaultRequestHeaders.UserAgent.ParseAdd("Mozilla/5.0 (X11; Linux x86_64) Chrome/120.0");
        }

        /// <summary>
        /// A new visitor who signs up with a fresh user name and keeps his token.
        /// </summary>
        public static Visitor SignedUp(Site site, string fullName = "Test User")
        {
            var visitor = new Visitor(site);
            string json = visitor.Post("CreateAccount", "userName", NewName(), "fullName", fullName, "password", "secret", "gravatar", "");
            Assert.Contains("\"Error\":true", json);
            visitor.Token = Value(json, "Token");
            return visitor;
        }

        public static string NewName()
        {
            // The first ten hex digits of a new GUID follow "user", giving 14-character names.
            return "user" + Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        public HttpResponseMessage Get(string path)
        {
            return _client.GetAsync(new Uri(_site.Address, path)).Result;
        }

        public string GetText(string path)
        {
            return Get(path).Content.ReadAsStringAsync().Result;
        }

        public HttpResponseMessage PostForResponse(string path, params string[] form)
        {
            var fields = new List<KeyValuePair<string, string>>();
            // The form is read as name, value pairs; an odd count makes form[i + 1] run past the
            // end and throw.
            for (int i = 0; i < form.Length; i += 2) fields.Add(new KeyValuePair<string, string>(form[i], form[i + 1]));
            return _client.PostAsync(new Uri(_site.Address, path), new FormUrlEncodedContent(fields)).Result;
        }

        public string Post(string path, params string[] form)
        {
            return PostForResponse(path, form).Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// A string or number field of a JSON answer.
        /// </summary>
        public static string Value(string json, string name)
        {
            // Takes the first match, skips an optional opening quote and stops at a quote, comma
            // or brace. For {"Token":"ab12","Error":true}, Token gives ab12 and Error gives true.
            // A missing field gives an empty string, and name goes into the pattern unescaped.
            return Regex.Match(json, "\"" + name + "\":\"?([^\",}]*)").Groups[1].Value;
        }
    }
}
