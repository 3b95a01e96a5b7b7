/*
 * Starts one GatewayServer per test run, lazily and under a lock, on a free loopback port. It
 * gives tests the server's URL, tokens from its version-1 and version-2 authentication, a form
 * submit that acts as a payer's browser, and a bare POST helper.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Web;
using LantaDor;
using Newtonsoft.Json.Linq;
using PaymentGateway;

namespace LantaDor.Tests
{
    /// <summary>One gateway stand-in for the test run, on a free port; pages are submitted as a payer's browser would.</summary>
    public static class Gateway
    {
        public const string AppId = "lantador-tests-app";
        private static readonly object Lock = new object();
        private static GatewayServer _server;

        public static string Url
        {
            get
            {
                // The lock makes parallel test classes share one server instead of each starting
                // its own.
                lock (Lock)
                {
                    if (_server == null)
                    {
                        // Port 0 lets the OS choose an unused port; the probe is stopped so the
                        // server can bind that port.
                        var probe = new TcpListener(IPAddress.Loopback, 0);
                        probe.Start();
                        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
                        probe.Stop();
                        _server = new GatewayServer(port, new[] { AppId });
                        _server.Start();
                    }
                    return _server.BaseUrl;
                }
            }
        }

        public static string Token(string customer = "C100")
        {
            string token = "";
            Assert(new Authentication().CreateToken(Url, customer, "Firm", "M1", AppId, ref token), token);
            return token;
        }

        public static string TokenV2()
        {
            string token = "";
            Assert(new APXN.Authentication().GetToken(Url + "/dev", AppId, ref token), token);
            return token;
        }

        /// <summary>Submits a page's form and returns what the result page shows.</summary>
        public static JObject Submit(string pageUrl, Dictionary<string, string> fields)
        {
            using (var client = new WebClient())
            {
                var query = HttpUtility.ParseQueryString(new System.Uri(pageUrl).Query);
                // Fields in the page's query string go into the form first, and the given fields
                // then overwrite or add to them; the form is posted to the URL without its query.
                var form = new System.Collections.Specialized.NameValueCollection(query);
                foreach (var f in fields) form[f.Key] = f.Value;
                var page = System.Text.Encoding.UTF8.GetString(client.UploadValues(pageUrl.Split('?')[0], "POST", form));
                // Without RegexOptions.Singleline the dot stops at line breaks, so the result JSON
                // must sit on one line inside the pre element; it is HTML-decoded before parsing.
                return JObject.Parse(HttpUtility.HtmlDecode(Regex.Match(page, "<pre id=\"result\">(.*?)</pre>").Groups[1].Value));
            }
        }

        public static JObject Post(string path)
        {
            using (var client = new WebClient())
                return JObject.Parse(client.UploadString(Url + path, ""));
        }

        /// <summary>
        /// Because this wrapper is named Assert, it hides Xunit.Assert inside this class, so it
        /// calls Xunit.Assert by its full name.
        /// </summary>
        private static void Assert(bool ok, string message) => Xunit.Assert.True(ok, message);
    }
}
