using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Advantage.Data.Provider;
using LorraTia.Common;
using Newtonsoft.Json.Linq;

namespace BralaTor.Tests
{
    /// <summary>
    /// The document storage service started as its Topshelf service starts it (WinService.Start), with
    /// settings made for the run: a free port, a docs folder of the run and the API key encrypted as the
    /// service decrypts it. The document index is an Advantage stand-in file
    /// made from 032's sql/docstore.sql with lawdocs rows 1-9 and LnkedDc rows 1-9; the service is given
    /// its connection string through SCS.
    /// </summary>
    public class DocServiceFixture : IDisposable
    {
        public const string ApiKey = "bralator-test-key", Password = "test-data-password", HeaderKey = "<header-decryption-key>";
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "bralator_tests_" + Guid.NewGuid().ToString("N"));
        public readonly string DocsFolder, IndexConnection, BaseAddress;
        public readonly HttpClient Http = new HttpClient();
        private readonly WinService service = new WinService();

        public DocServiceFixture()
        {
            DocsFolder = Path.Combine(Dir, "docs") + Path.DirectorySeparatorChar;
            IndexConnection = "Data Source=" + Path.Combine(Dir, "docs.add") + ";User ID=<DBUSR>;Password=<DBPWD>";
            Directory.CreateDirectory(Dir);
            string sql = Regex.Replace(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sql", "docstore.sql")), "(?m)^--.*$", "");
            foreach (string statement in sql.Split(';').Where(s => s.Trim().Length > 0))
                Db(statement);
            for (int i = 1; i <= 9; i++)
            {
                Db("insert into lawdocs (doc_name, full_path) values (:name, :path)", new AdsParameter(":name", "doc" + i), new AdsParameter(":path", "C:\\docs\\doc" + i));
                Db("insert into LnkedDc (filename) values (:path)", new AdsParameter(":path", "C:\\docs\\link" + i + ".txt"));
            }

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            BaseAddress = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            // Mono reads application settings from the entry program's config file (the test runner's
            // here), so the run's values are set on the service's settings object.
            var settings = (ApplicationSettingsBase)typeof(WinService).Assembly.GetType("BralaTor.Properties.Settings").GetProperty("Default").GetValue(null);
            settings["listen"] = BaseAddress;
            settings["folder"] = DocsFolder;
            settings["apikey"] = HBCrypt.HB_CryptBase64(ApiKey, HeaderKey);
            service.Start(null);

            JObject saved = Call(HttpMethod.Post, "SCS", new JObject { ["db"] = IndexConnection });
            if ((int)saved["errorno"] != 0) throw new InvalidOperationException("SCS: " + saved);
        }

        /// <summary>A call on document id of customer firm1, data folder data1.</summary>
        public JObject Call(HttpMethod method, string id, JObject body = null, string apiKey = ApiKey, string password = Password)
        {
            var request = new HttpRequestMessage(method, BaseAddress + "api3/ALDocuments/firm1/data1/" + id);
            if (apiKey != null) request.Headers.Add("X-Api-Key", apiKey);
            request.Headers.Add("X-enc", HBCrypt.HB_CryptBase64(password, HeaderKey));
            if (body != null) request.Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json");
            using (HttpResponseMessage response = Http.SendAsync(request).Result)
                return JObject.Parse(response.Content.ReadAsStringAsync().Result);
        }

        public object Scalar(string sql, params AdsParameter[] values)
        {
            using (var c = new AdsConnection(IndexConnection))
                return AdsHelper.ExecuteScalar(c, System.Data.CommandType.Text, sql, values);
        }

        public void Db(string statement, params AdsParameter[] values)
        {
            using (var c = new AdsConnection(IndexConnection))
                AdsHelper.ExecuteNonQuery(c, System.Data.CommandType.Text, statement, values);
        }

        public string[] DocFiles() =>
            Directory.Exists(DocsFolder) ? Directory.GetFiles(DocsFolder, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".tks")).ToArray() : new string[0];

        public void Dispose()
        {
            service.Stop(null);
            Http.Dispose();
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
