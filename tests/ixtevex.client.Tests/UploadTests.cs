/*
 * Puts the relay client in front of the REST API and OAuth services started by ApiFixture, with a
 * document upload server at AzureDocUploadUrl, and uploads a file in chunks through the relay.
 * UploadFixture writes a copy of the test config with apiweb and apiconnect pointed at those
 * services. It then starts ServiceFixture in a new app domain that reads that copy, with RelayHost
 * carrying the start and stop calls across. Dispose stops the relay before unloading its domain,
 * then stops the upload server and the API.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Xml.Linq;
using LorraTia.RestfulAPI.Tests;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ixtevex.client.Tests
{
    /// <summary>
    /// The relay client (031) forwarding to the running REST API (029) and OAuth service (016)
    /// (ApiFixture), with the document upload stand-in behind 029 at its AzureDocUploadUrl. 031 runs
    /// as ServiceFixture starts it, in an app domain of its own that reads a config made for the run
    /// pointing apiweb and apiconnect at those services (031 reads them once per process).
    /// </summary>
    public sealed class UploadFixture : IDisposable
    {
        public readonly ApiFixture Api = new ApiFixture();
        public readonly DocUploadServer.DocUploadServer Upload;
        public readonly string Relay;
        private readonly AppDomain domain;
        /// <summary>
        /// A proxy to the RelayHost living in the other domain.
        /// </summary>
        private readonly RelayHost host;

        /// <summary>
        /// As a MarshalByRefObject, its calls from this domain run on the instance in the new
        /// domain, so ServiceFixture and the service live there.
        /// </summary>
        public class RelayHost : MarshalByRefObject
        {
            private ServiceFixture service;
            public string Start() { service = new ServiceFixture(); return service.Relay; }
            public void Stop() { service.Dispose(); }
        }

        public UploadFixture()
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "doc-upload");
            // Clearing the folder keeps a file left by an earlier run from satisfying the final
            // byte comparison.
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            Upload = new DocUploadServer.DocUploadServer
            {
                Prefix = System.Configuration.ConfigurationManager.AppSettings["AzureDocUploadUrl"] + "/",
                Code = System.Configuration.ConfigurationManager.AppSettings["AzureDocUploadCode"],
                Folder = folder,
            };
            Upload.Start();
            // The end carries no where, type or status code: this company allows a document without them.
            using (var conn = new Npgsql.NpgsqlConnection(ApiFixture.Server + "Database=" + ApiFixture.Db + ";SearchPath=" + ApiFixture.Schema))
            {
                conn.Open();
                new Npgsql.NpgsqlCommand("INSERT INTO lawcodes (u_id, code, descript, codetype) VALUES ('AA10', '', 'None', 'WHERE'), ('AA11', '', 'None', 'DOC_TYPE'), ('AA12', '', 'None', 'DOC_STATUS')", conn).ExecuteNonQuery();
            }

            XDocument doc = XDocument.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            // Keyed by each add element's key attribute; a duplicate key would throw here.
            var settings = doc.Root.Element("appSettings").Elements("add").ToDictionary(e => (string)e.Attribute("key"));
            settings["apiweb"].SetAttributeValue("value", Api.ApiAddress);
            settings["apiconnect"].SetAttributeValue("value", Api.OAuthAddress);
            string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "relay-upload.config");
            doc.Save(config);
            // The same base directory loads the same assemblies; only the configuration file
            // differs.
            domain = AppDomain.CreateDomain("relay client", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            host = (RelayHost)domain.CreateInstanceAndUnwrap(typeof(RelayHost).Assembly.FullName, typeof(RelayHost).FullName);
            Relay = host.Start();
        }

        public void Dispose()
        {
            // Stop runs OnStop and the closed-port check inside the domain, before the domain is
            // unloaded.
            host.Stop();
            AppDomain.Unload(domain);
            Upload.Dispose();
            Api.Dispose();
        }
    }

    [Collection("relay client")]
    public class UploadTests : IClassFixture<UploadFixture>
    {
        private readonly UploadFixture f;
        /// <summary>
        /// Static, so one client with a 60 second timeout serves every test in the class.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

        public UploadTests(UploadFixture fixture) { f = fixture; }

        private JObject Post(string path, string body, params string[] headers)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, f.Relay + path) { Content = new StringContent(body, Encoding.UTF8, "application/json") };
            // Each request gets a fresh token from ApiFixture.
            request.Headers.Add("Auth1", "Bearer " + f.Api.Token());
            request.Headers.Add("Sess1", "upload-session-1");
            for (int i = 0; i < headers.Length; i += 2) request.Headers.Add(headers[i], headers[i + 1]);
            return JObject.Parse(Http.SendAsync(request).Result.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// The start and end positions travel in headers, and the end is exclusive, e.g. 0 and 400
        /// for the first 400 bytes.
        /// </summary>
        private JObject Chunk(string base64, int start, int end) =>
            Post("/documents/v1/upload", new JObject { ["IncomingRequest"] = base64 }.ToString(),
                "docStartPos", start.ToString(), "docEndPos", end.ToString(), "docMatterUid", "AA00302", "docContactUid", "AA00102");

        [Fact]
        public void TwoChunksAndTheEndGiveTheFileThroughTheRestApi()
        {
            // i * 7 wraps in the byte cast, e.g. 37 * 7 = 259 becomes 3, giving 700 bytes that
            // vary.
            byte[] bytes = Enumerable.Range(0, 700).Select(i => (byte)(i * 7)).ToArray();

            // Text that isn't valid base64 is refused with the relay's error.
            var refused = Chunk("not base64!", 0, 5);
            Assert.False((bool)refused["success"]);
            Assert.NotNull(refused["error"]["Relay Connect Controller Error"]);

            var first = Chunk(Convert.ToBase64String(bytes, 0, 400), 0, 400);
            var second = Chunk(Convert.ToBase64String(bytes, 400, 300), 400, 700);
            // The end request lists the chunk ids from each chunk's model in order, with the total
            // size of 700.
            var end = Post("/documents/v1/uploadend", new JObject
            {
                ["IncomingRequest"] = new JObject
                {
                    ["matterId"] = "AA00302", ["contactId"] = "AA00102", ["fileName"] = "upload-test.bin",
                    ["chunkIdList"] = new JArray((string)first["model"], (string)second["model"]), ["fileSize"] = bytes.Length,
                },
            }.ToString());

            Assert.True((bool)end["success"], end.ToString());
            Assert.Equal("AA00302", (string)end["model"]["matterUid"]);
            // The reported path differs from where the upload server stores the file under its
            // folder; the bytes found there must equal the source bytes.
            Assert.Equal(@"\\docshost.example\Abacus\Docs\upload-test.bin", (string)end["model"]["fullPath"]);
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(f.Upload.Folder, "files", "{Abacus}", "Docs", "upload-test.bin")));
        }
    }
}
