/*
 * Checks the relay mode of the query class end to end. An HttpListener on a fixed loopback port
 * takes the single request the query sends, checks the hash it carries, tries to decrypt its SQL
 * and replies with one row holding what it found. The test reads that row back through
 * QueryAbacusDB and asserts on the path, the hash check and the SQL text, so a server-side problem
 * shows up as a wrong value rather than a hang.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using Newtonsoft.Json;
using Xunit;

namespace LorraTia.DataAccessLayer.Tests
{
    public class RelayTests
    {
        /// <summary>
        /// A connection string with DDPassword sends the query to the relay service; the relay can
        /// check the hash and read the SQL with the shared relay key (setting DALRelayKey).
        /// </summary>
        [Fact]
        public void RelayModePostsEncryptedCallAndReturnsTheRelayRows()
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:5190/dataaccessservice/");
            listener.Start();
            Task server = Task.Run(() =>
            {
                // Handles exactly one request; GetContext blocks until that request arrives.
                HttpListenerContext ctx = listener.GetContext();
                var call = JsonConvert.DeserializeObject<SqlAndParams>(new StreamReader(ctx.Request.InputStream).ReadToEnd());
                var row = new Dictionary<string, string>
                {
                    { "path", ctx.Request.Url.AbsolutePath },
                    { "hashOk", call.transferSecurity.isHashValid(JsonConvert.SerializeObject(call.sql), call.transferSecurity.Hash_sql).ToString() },
                    { "sql", "not readable with the relay key" },
                };
                // Decrypts with the sent key joined to the test relay key; if that fails, the row
                // keeps its placeholder text and the assertion below reports it.
                try { row["sql"] = new StringExtensions_Dashes().RemoveDashes(call.sql, call.transferSecurity.Key + "lt-test-relay-key"); }
                catch (System.Security.Cryptography.CryptographicException) { }
                // Wraps the row in a successful JSResponse, the shape the client parses.
                byte[] reply = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new JSResponse<List<Dictionary<string, string>>> { success = true, model = new List<Dictionary<string, string>> { row } }));
                ctx.Response.OutputStream.Write(reply, 0, reply.Length);
                ctx.Response.Close();
            });
            try
            {
                // The DDPassword entry in the connection string is what selects relay mode.
                var ci = new ConnectionInfo("tester", "1", "Test Co", "Data Source=firm1;DDPassword=secret", 30, "firm1");
                var row = new Query.Common(ci).QueryAbacusDB("SELECT last FROM law1").Single();

                // The request path is the service base path followed by the method name.
                Assert.Equal("/dataaccessservice/QueryAbacusDB", row["path"]);
                Assert.Equal("True", row["hashOk"]);
                Assert.Equal("SELECT last FROM law1", row["sql"]);
            }
            finally
            {
                // The wait is limited to five seconds so a missing request can't hang the test;
                // closing the listener afterwards ends a GetContext that is still waiting.
                server.Wait(5000);
                listener.Close();
            }
        }
    }
}
