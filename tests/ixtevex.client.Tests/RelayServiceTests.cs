/*
 * Runs the relay client Windows service in-process and checks what it forwards. RecordingBackend
 * listens on the back-end port and keeps only the last request it received. ServiceFixture starts
 * the relay auth server and the service, waits for the relay heartbeat, and on dispose stops both
 * and checks that the relay port is closed. The tests send requests to the relay address through
 * Send and compare either what the back end saw or what the relay answered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ixtevex.client.Tests
{
    /// <summary>A local back end that records the last request and echoes it as JSON.</summary>
    public sealed class RecordingBackend : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// The listener thread overwrites these on every request, so they hold the last request
        /// only.
        /// </summary>
        public string Method, Path, Authorization, Session, Body;
        public System.Collections.Specialized.NameValueCollection Headers;

        public RecordingBackend(string prefix)
        {
            listener.Prefixes.Add(prefix);
            listener.Start();
            // One background thread serves the requests one at a time; once Dispose stops the
            // listener, GetContext throws and the thread ends.
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext c;
                    try { c = listener.GetContext(); } catch (Exception) { return; }
                    Method = c.Request.HttpMethod;
                    Path = c.Request.Url.PathAndQuery;
                    Authorization = c.Request.Headers["Authorization"];
                    Session = c.Request.Headers["APISessionId"];
                    Headers = c.Request.Headers;
                    Body = new StreamReader(c.Request.InputStream).ReadToEnd();
                    // The reply echoes the method and path, e.g. {"echo":"GET
                    // /api/matters/v1/m-7"}, so a test can see which path the relay forwarded.
                    byte[] reply = Encoding.UTF8.GetBytes("{\"echo\":\"" + Method + " " + Path + "\"}");
                    c.Response.ContentType = "application/json";
                    c.Response.OutputStream.Write(reply, 0, reply.Length);
                    c.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose() { listener.Stop(); listener.Close(); }
    }

    /// <summary>
    /// Starts the service as the service manager would (constructor, then OnStart) against the relay
    /// auth stand-in; the relay address it hands out is a free local port. Disposing stops it (OnStop)
    /// and checks that the relay address is closed.
    /// </summary>
    public sealed class ServiceFixture : IDisposable
    {
        public readonly RelayAuthServer.RelayAuthServer Auth;
        /// <summary>
        /// A fixed port, so every fixture in the process uses the same back-end address.
        /// </summary>
        public readonly RecordingBackend Backend = new RecordingBackend("http://127.0.0.1:5221/");
        public readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        public readonly string Relay;
        private readonly int relayPort;
        private readonly ServiceBase service;

        public ServiceFixture()
        {
            // Binding port 0 and then stopping yields a free port, which becomes the relay
            // address.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            relayPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Relay = "http://127.0.0.1:" + relayPort + "/ixtevex";
            // Only CUST-T9 is licensed, and the namespace handed out is the probed port, so the
            // service opens its relay listener there.
            Auth = new RelayAuthServer.RelayAuthServer
            {
                Prefix = "http://127.0.0.1:5223/",
                LicensedCustomers = new List<string> { "CUST-T9" },
                RelayNamespace = "127.0.0.1:" + relayPort,
                RelayResources = new List<string> { "ixtevex" },
            };
            Auth.Start();

            // The service type is found by name in the client assembly and built by its
            // constructor, as the service manager would build it.
            var type = typeof(ixtevex.client.Utilities.SendRequest).Assembly.GetType("ixtevex.client.IXTEVEXClientService");
            service = (ServiceBase)Activator.CreateInstance(type);
            // OnStart is protected, so it is called through reflection.
            Invoke("OnStart", new object[] { new string[0] });

            // Polls the relay heartbeat up to 300 times, 100 ms apart: about 30 seconds plus
            // request time. A refused connection surfaces as an AggregateException from Result.
            for (int i = 0; i < 300; i++)
            {
                try
                {
                    if (Http.GetAsync(Relay + "/v1/hostname/h/system/otxclient").Result.IsSuccessStatusCode) return;
                }
                catch (AggregateException) { }
                Thread.Sleep(100);
            }
            throw new System.TimeoutException("The relay listener did not open.");
        }

        /// <summary>
        /// Only non-public instance methods are searched, which covers OnStart and OnStop.
        /// </summary>
        private void Invoke(string name, object[] args) =>
            service.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, args);

        public void Dispose()
        {
            Invoke("OnStop", new object[0]);
            Auth.Dispose();
            Backend.Dispose();
            bool open;
            // A successful connection means the listener still accepts; a SocketException means it
            // has closed.
            try { using (new TcpClient("127.0.0.1", relayPort)) open = true; }
            catch (SocketException) { open = false; }
            if (open) throw new InvalidOperationException("The relay listener is still open after OnStop.");
        }
    }

    [Collection("relay client")] // one relay client at a time: the fixtures share the auth and back-end ports
    public class RelayServiceTests : IClassFixture<ServiceFixture>
    {
        private readonly ServiceFixture f;

        public RelayServiceTests(ServiceFixture fixture) { f = fixture; }

        /// <summary>
        /// Extra headers come in as name, value pairs in more, and headers false leaves out Auth1
        /// and Sess1. The reply body is returned as text whatever the status code.
        /// </summary>
        private string Send(string method, string path, string body = null, bool headers = true, params string[] more)
        {
            var request = new HttpRequestMessage(new HttpMethod(method), f.Relay + path);
            for (int i = 0; i < more.Length; i += 2) request.Headers.Add(more[i], more[i + 1]);
            if (headers)
            {
                request.Headers.Add("Auth1", "Bearer tok-1");
                request.Headers.Add("Sess1", "sess-1");
            }
            if (body != null) request.Content = new StringContent(body, Encoding.UTF8, "application/json");
            return f.Http.SendAsync(request).Result.Content.ReadAsStringAsync().Result;
        }

        [Fact]
        public void TokenRouteAddsCompanyDatabaseValuesAndPostsToOAuth()
        {
            // The UrlCreds lines are sent without caller headers, and the back end receives them
            // joined with "&".
            Send("POST", "/Connect/token", "{\"UrlCreds\":[\"grant_type=password\",\"username=amy\",\"acr_values=company:ACME companyid:xxx\"]}", false);
            Assert.Equal("POST /connect/token", f.Backend.Method + " " + f.Backend.Path);
            // The relay replaces companyid xxx with the licensed CUST-T9, appends the environment
            // and database values, and lowercases the path.
            Assert.Equal("grant_type=password&username=amy&acr_values=company:ACME companyid:CUST-T9 path: enviro:test connxto:30 dbname:lt_db dbhost:127.0.0.1 dbport:5432 dbschema:public ispostgres:true", f.Backend.Body);
        }

        [Theory]
        [InlineData("GET", "/matters/v1/m-7", null, "/api/matters/v1/m-7", "")]
        [InlineData("POST", "/matters/v1", "{\"IncomingRequest\":{\"name\":\"Smith\"}}", "/api/matters/v1", "{\"name\":\"Smith\"}")]
        [InlineData("PUT", "/matters/v1/m-7", "{\"IncomingRequest\":{\"name\":\"Jones\"}}", "/api/matters/v1/m-7", "{\"name\":\"Jones\"}")]
        [InlineData("PATCH", "/matters/v1/m-7", "{\"IncomingRequest\":{\"name\":\"Lee\"}}", "/api/matters/v1/m-7", "{\"name\":\"Lee\"}")]
        [InlineData("DELETE", "/matters/v1/m-7", null, "/api/matters/v1/m-7", "")]
        public void VerbRouteIsForwardedWithCallerHeaders(string method, string path, string body, string apiPath, string apiBody)
        {
            string reply = Send(method, path, body);
            Assert.Equal("{\"echo\":\"" + method + " " + apiPath + "\"}", reply);
            // Auth1 and Sess1 reach the back end as Authorization and APISessionId.
            Assert.Equal("Bearer tok-1", f.Backend.Authorization);
            Assert.Equal("sess-1", f.Backend.Session);
            // The relay unwraps IncomingRequest; whitespace and line breaks are stripped before
            // comparing because the forwarded JSON may be formatted differently.
            Assert.Equal(apiBody, f.Backend.Body.Replace("\r", "").Replace("\n", "").Replace(" ", ""));
        }

        [Fact]
        public void HeartbeatAnswersForRelayAndForApi()
        {
            // The relay answers the otxclient heartbeat itself, while alapi is forwarded to the
            // API's quick heartbeat and its reply shows up in model.
            var relay = JObject.Parse(Send("GET", "/v1/hostname/h/system/otxclient"));
            Assert.True((bool)relay["success"]);
            Assert.StartsWith("Relay is responding!", (string)relay["model"]);

            var api = JObject.Parse(Send("GET", "/v2/hostname/h/system/alapi"));
            Assert.Equal("GET /api/heartbeat/v2/quick", f.Backend.Method + " " + f.Backend.Path);
            Assert.Contains("/api/heartbeat/v2/quick", (string)api["model"]);
        }

        [Fact]
        public void MissingCallerHeadersGiveRelayError()
        {
            // Without Auth1 and Sess1 the relay answers with its own error instead of forwarding
            // the request.
            var reply = JObject.Parse(Send("GET", "/matters/v1", headers: false));
            Assert.False((bool)reply["success"]);
            Assert.NotNull(reply["error"]["Relay Connect Controller Error"]);
        }
    }
}
