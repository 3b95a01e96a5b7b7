/*
 * Tests the running REST API over HTTP, with ApiFixture supplying the service address and bearer
 * tokens. Every request in Send goes through one shared HttpClient. Send attaches a token unless
 * auth is false and always adds the same APISessionId header. It blocks for the response and
 * parses the body as JSON when it starts with a brace or bracket, otherwise wrapping the raw text.
 * Tests then check the status and read success, model, paging or message.error from that JSON.
 * Several tests add matters, contacts, notes, emails, tickets or custom rows to the one shared
 * data set.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LorraTia.RestfulAPI.Tests
{
    /// <summary>Requests over HTTP to the running REST API service, as the seeded user with a token from the OAuth service.</summary>
    public partial class ApiTests : IClassFixture<ApiFixture>
    {
        private readonly ApiFixture fx;
        /// <summary>
        /// Static so that every test shares one client; xUnit builds a new ApiTests for each test.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient();

        public ApiTests(ApiFixture fx) { this.fx = fx; }

        private (HttpStatusCode, JToken) Send(HttpMethod method, string path, string json = null, bool auth = true, string token = null)
        {
            var req = new HttpRequestMessage(method, fx.ApiAddress + path);
            // A token passed by the caller wins; otherwise the fixture's default token is used.
            if (auth) req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token ?? fx.Token());
            req.Headers.Add("APISessionId", "test-session-1"); // client-portal users are held to one session
            if (json != null) req.Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
            // Result blocks until the response arrives; an error status is returned rather than
            // thrown, so tests can assert on 401 and 500.
            HttpResponseMessage r = Http.SendAsync(req).Result;
            string body = r.Content.ReadAsStringAsync().Result;
            // A body that doesn't start with a brace or bracket is kept as a string JValue, which
            // lets the heartbeat test cast it to string.
            return (r.StatusCode, body.StartsWith("{") || body.StartsWith("[") ? JToken.Parse(body) : new JValue(body));
        }

        [Fact]
        public void Heartbeat_AnswersWithoutAToken()
        {
            var (status, body) = Send(HttpMethod.Get, "/api/heartbeat/v2/quick", auth: false);

            Assert.Equal(HttpStatusCode.OK, status);
            // The quick heartbeat answers plain text, so body is the wrapped string, not JSON.
            Assert.Contains("RESTful API is responding", (string)body);
        }

        [Fact]
        public void WithoutAToken_Is401()
        {
            var (status, _) = Send(HttpMethod.Get, "/api/matters/v1", auth: false);

            Assert.Equal(HttpStatusCode.Unauthorized, status);
        }

        [Fact]
        public void ATokenWithABrokenSignature_Is401()
        {
            string token = fx.Token();
            var req = new HttpRequestMessage(HttpMethod.Get, fx.ApiAddress + "/api/matters/v1");
            // Replaces the last four characters, choosing BBBB when the token already ends in AAAA
            // so the signature always changes; the request is built here, so it carries no
            // APISessionId header.
            req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token.Substring(0, token.Length - 4) + (token.EndsWith("AAAA") ? "BBBB" : "AAAA"));

            Assert.Equal(HttpStatusCode.Unauthorized, Http.SendAsync(req).Result.StatusCode);
        }

        [Fact]
        public void CorsPreflight_AnswersTheAllowedOriginOnly()
        {
            // Sends OPTIONS with an Origin and the method and header a browser would ask for, as a
            // preflight does.
            HttpResponseMessage Preflight(string origin)
            {
                var req = new HttpRequestMessage(HttpMethod.Options, fx.ApiAddress + "/api/matters/v1");
                req.Headers.Add("Origin", origin);
                req.Headers.Add("Access-Control-Request-Method", "GET");
                req.Headers.Add("Access-Control-Request-Headers", "authorization");
                return Http.SendAsync(req).Result;
            }

            HttpResponseMessage allowed = Preflight("http://127.0.0.1:4200"), other = Preflight("http://elsewhere.example");

            Assert.Equal(HttpStatusCode.OK, allowed.StatusCode);
            Assert.Equal("http://127.0.0.1:4200", allowed.Headers.GetValues("Access-Control-Allow-Origin").Single());
            // Only the allowed origin is echoed back; for the other one the header is missing
            // altogether.
            Assert.False(other.Headers.Contains("Access-Control-Allow-Origin"));
        }

        [Fact]
        public void Matters_PagedAndFiltered_ThenOneByUid()
        {
            // One record per page, sorted by case number, with a LIKE on the matter text: the page
            // holds the first match, M2, and the total still counts both matches.
            var (status, body) = Send(HttpMethod.Post, "/api/matters/v1/paging",
                "{\"pageNum\":1,\"recordsPerPage\":1,\"sortField\":\"caseNum\",\"sortFieldAsc\":\"true\",\"complexFilters\":[{\"fieldName\":\"matter\",\"filterValue\":\"%e%\",\"operation\":\"LIKE\"}]}");
            // A single matter is read by its uid, not its case number.
            var (oneStatus, one) = Send(HttpMethod.Get, "/api/matters/v1/AA00303");

            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(new[] { "M2" }, body["model"].Select(m => (string)m["matter"]["caseNum"]));
            Assert.Equal(2, (int)body["paging"]["totalRecordCount"]);
            Assert.Equal(HttpStatusCode.OK, oneStatus);
            Assert.Equal("Davis lease", (string)one["model"]["matter"]);
        }

        [Fact]
        public void Matter_Created_ThenUpdated()
        {
            // The POST returns the new uid, the PUT targets that uid, and the GET after it shows
            // the change was stored.
            var (status, body) = Send(HttpMethod.Post, "/api/matters/v1", "{\"matter\":\"Fox v. Gray\",\"caseNum\":\"M9\",\"attorney\":\"JD\",\"caseCode\":\"LIT\"}");
            string uid = (string)body["model"]["uid"];
            var (putStatus, put) = Send(HttpMethod.Put, "/api/matters/v1/" + uid, "{\"matter\":\"Fox v. Gray (settled)\",\"caseNum\":\"M9\",\"attorney\":\"JD\",\"caseCode\":\"LIT\"}");

            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(HttpStatusCode.OK, putStatus);
            Assert.Equal("Fox v. Gray (settled)", (string)put["model"]["matter"]);
            Assert.Equal("Fox v. Gray (settled)", (string)Send(HttpMethod.Get, "/api/matters/v1/" + uid).Item2["model"]["matter"]);
        }

        [Fact]
        public void Matter_WithACaseNumberTaken_GetsTheNextFreeOne()
        {
            // M1 is taken, so the API gives the first free suffixed number; the body is the
            // assertion message so a failure shows the server's error.
            var (status, body) = Send(HttpMethod.Post, "/api/matters/v1", "{\"matter\":\"Adams v. Brown II\",\"caseNum\":\"M1\",\"attorney\":\"JD\",\"caseCode\":\"LIT\"}");

            Assert.True(status == HttpStatusCode.OK, body.ToString());
            Assert.Equal("M1.1", (string)body["model"]["caseNum"]);
        }

        [Fact]
        public void Event_AddedToAMatter()
        {
            // The event is linked by matterUid, and the caseNum in the response shows the API
            // resolved that uid to M1.
            var (status, body) = Send(HttpMethod.Post, "/api/events/v1",
                "{\"title\":\"DEPO\",\"priority\":\"H\",\"where\":\"OFF\",\"status\":\"O\",\"calcWhenDateTimeUTC\":\"2026-12-22T00:00:00\",\"calcTimeType\":\"NULL\",\"type\":\"A\",\"matterUid\":\"AA00301\",\"who\":\"JD\"}");

            Assert.True(status == HttpStatusCode.OK, body.ToString());
            Assert.Equal("M1", (string)body["model"]["caseNum"]);
        }

        [Fact]
        public void Note_AddedToAMatter_IsListed()
        {
            var (status, body) = Send(HttpMethod.Post, "/api/lawNotes/v1",
                "{\"note\":\"Called the client\",\"type\":\"N\",\"calcTimeType\":\"NULL\",\"matterUid\":\"AA00301\",\"contactUid\":\"AA00101\"}");
            // The list is searched as text for the new note's uid.
            var (_, list) = Send(HttpMethod.Get, "/api/lawNotes/v1");

            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal("M1", (string)body["model"]["caseNum"]);
            Assert.Contains((string)body["model"]["uid"], list["model"].ToString());
        }

        [Fact]
        public void Email_BodyIsKept_OnAddAndUpdate()
        {
            var (status, body) = Send(HttpMethod.Post, "/api/lawEmails/v1",
                "{\"subject\":\"Retainer\",\"from\":\"jdoe@firm.example\",\"to\":\"ann@client.example\",\"body\":\"Please sign.\",\"matterUid\":\"AA00301\",\"calcTimeType\":\"NULL\"}");
            Assert.True(status == HttpStatusCode.OK, body.ToString());
            string uid = (string)body["model"]["uid"];
            var (putStatus, put) = Send(HttpMethod.Put, "/api/lawEmails/v1/" + uid,
                "{\"subject\":\"Retainer\",\"from\":\"jdoe@firm.example\",\"to\":\"ann@client.example\",\"body\":\"Signed, thank you.\",\"matterUid\":\"AA00301\",\"calcTimeType\":\"NULL\"}");

            Assert.Equal("Please sign.", (string)body["model"]["body"]);
            Assert.True(putStatus == HttpStatusCode.OK, put.ToString());
            // The single email read nests the record under lawEmail, so the body is read from
            // there.
            Assert.Equal("Signed, thank you.", (string)Send(HttpMethod.Get, "/api/lawEmails/v1/" + uid).Item2["model"]["lawEmail"]["body"]);
        }

        [Fact]
        public void Delta_OfMatters_ListsTheDeletedOne()
        {
            // Uses the token parameter of Send to pass a token issued to another client; the
            // deleted list must hold exactly AA00399.
            var (status, body) = Send(HttpMethod.Get, "/api/deltas/v1/matters/2026-01-01/2026-12-31", token: fx.Token("mobileclient", "<mobile-client-secret>")); // deltas serve the mobile app

            Assert.True(status == HttpStatusCode.OK, body.ToString());
            Assert.Equal(new[] { "AA00399" }, body["model"]["deleted"].Select(d => (string)d));
        }

        [Fact]
        public void CustomTable_RowAdded_ThenUpdated()
        {
            // PATCH without a pk in the path adds a row; field names go in upper-case and come
            // back lower-case in the model.
            var (status, body) = Send(new HttpMethod("PATCH"), "/api/customtable/v1/tablename/Intake", "{\"CASENUM\":\"M1\",\"REFERRAL\":\"web\"}");
            Assert.True(status == HttpStatusCode.OK, body.ToString());
            string pk = (string)body["model"]["pk"];
            // PATCH with the pk in the path updates that row.
            var (putStatus, put) = Send(new HttpMethod("PATCH"), "/api/customtable/v1/tablename/Intake/" + pk, "{\"REFERRAL\":\"phone\"}");

            Assert.Equal("M1", (string)body["model"]["casenum"]);
            Assert.True(putStatus == HttpStatusCode.OK, put.ToString());
            // PAGING with fieldsToSelect limits the columns; the JSON is compared unindented so
            // the substring match doesn't depend on whitespace.
            var (_, list) = Send(HttpMethod.Post, "/api/customtable/v1/tablename/Intake/PAGING", "{\"fieldsToSelect\":[\"PK\",\"REFERRAL\"]}");
            Assert.Contains("\"referral\":\"phone\"", list.ToString(Newtonsoft.Json.Formatting.None));
        }

        [Fact]
        public void CustomTable_UpdateBodyHoldingThePK_UpdatesThatRow()
        {
            var (_, body) = Send(new HttpMethod("PATCH"), "/api/customtable/v1/tablename/Intake", "{\"CASENUM\":\"M1\",\"REFERRAL\":\"web\"}");
            string pk = (string)body["model"]["pk"];

            // The body also repeats PK; the update must still hit that row and return the same pk.
            var (status, put) = Send(new HttpMethod("PATCH"), "/api/customtable/v1/tablename/Intake/" + pk, "{\"PK\":\"" + pk + "\",\"REFERRAL\":\"fax\"}");

            Assert.True(status == HttpStatusCode.OK, put.ToString());
            Assert.Equal(pk, (string)put["model"]["pk"]);
            var (_, list) = Send(HttpMethod.Post, "/api/customtable/v1/tablename/Intake/PAGING", "{\"fieldsToSelect\":[\"PK\",\"REFERRAL\"]}");
            Assert.Contains("\"referral\":\"fax\"", list.ToString(Newtonsoft.Json.Formatting.None));
        }

        [Fact]
        public void DeepHeartbeat_FindsTheShippedSettingAndTheLibrary()
        {
            // The practice program's data folder, where the library check opens its data dictionary
            // (C:\Abacus\V23\Data01): under Mono the drive letter is a folder of the working directory.
            bool made = !Directory.Exists("C:");
            // Paths are relative to the working directory; made records whether a C: folder
            // existed before, so only one created here is removed.
            Directory.CreateDirectory("C:/Abacus/V23/Data01");
            try
            {
                // The deep heartbeat needs no token and takes an empty JSON array.
                var (status, body) = Send(HttpMethod.Post, "/api/heartbeat/v1", "[]", auth: false);

                Assert.True(status == HttpStatusCode.OK, body.ToString());
                Assert.Contains("I found the web config!", body.ToString());
                Assert.Contains("I found the LorraTia DLL!", body.ToString());
            }
            finally
            {
                if (made) Directory.Delete("C:", true);
            }
        }

        [Fact]
        public void Contact_Created_ThenUpdated()
        {
            var (status, body) = Send(HttpMethod.Post, "/api/contacts/v1", "{\"contactNum\":\"C8\",\"lastname\":\"Evans\",\"firstname\":\"Eve\",\"contactClass\":\"CLI\",\"state\":\"NY\",\"attorney\":\"JD\"}");
            Assert.True(status == HttpStatusCode.OK, body.ToString());
            string uid = (string)body["model"]["uid"];
            // The PUT resends every field, and the follow-up GET shows the new last name was
            // stored.
            var (putStatus, put) = Send(HttpMethod.Put, "/api/contacts/v1/" + uid, "{\"contactNum\":\"C8\",\"lastname\":\"Evans-Hart\",\"firstname\":\"Eve\",\"contactClass\":\"CLI\",\"state\":\"NY\",\"attorney\":\"JD\"}");

            Assert.True(putStatus == HttpStatusCode.OK, put.ToString());
            Assert.Equal("Evans-Hart", (string)Send(HttpMethod.Get, "/api/contacts/v1/" + uid).Item2["model"]["lastname"]);
        }

        [Fact]
        public void Contact_WithUnknownCodes_IsRefused()
        {
            // Validation errors come back per field: entries for where Code and state Code must be
            // present, while none may exist for attorney Code.
            var (status, body) = Send(HttpMethod.Post, "/api/contacts/v1", "{\"contactNum\":\"C9\",\"lastname\":\"Evans\",\"firstname\":\"Eve\",\"contactClass\":\"VEN\",\"state\":\"ZZ\",\"attorney\":\"JD\"}");

            // The API answers a refused save with 500, not 400.
            Assert.Equal(HttpStatusCode.InternalServerError, status);
            JToken errors = body["message"]["error"];
            Assert.NotNull(errors["where Code"]);
            Assert.NotNull(errors["state Code"]);
            Assert.Null(errors["attorney Code"]);
        }

        [Fact]
        public void Contact_Delete_IsNotAllowedForAUser()
        {
            // A plain user may not delete contacts; the refusal arrives as a 500 with the reason
            // as the first authorizationCheck entry.
            var (status, body) = Send(HttpMethod.Delete, "/api/contacts/v1/AA00102");

            Assert.Equal(HttpStatusCode.InternalServerError, status);
            Assert.Contains("does not have access to Delete Contact records", (string)body["message"]["error"]["authorizationCheck"][0]);
        }

        /// <summary>A query that fails answers 500 with a bare apiError: the exception's text goes to the log only.</summary>
        [Theory]
        [InlineData("/api/lawcode/v1/codetype/STATE/code/2026-12-01")] // the date-like code is bound as a timestamp, which the text column refuses
        [InlineData("/api/documents/sql/v1")] // its Advantage-dialect SQL, which PostgreSQL refuses
        public void FailedQuery_SendsNoExceptionText(string path)
        {
            var (status, body) = Send(HttpMethod.Get, path);

            Assert.Equal(HttpStatusCode.InternalServerError, status);
            // Comparing the whole apiError array with one item also shows that no second entry
            // carries the exception text.
            Assert.Equal(new[] { "Failed to Retrieve Data" }, body["message"]["error"]["apiError"].Select(e => (string)e));
        }

        [Fact]
        public void TimeTicket_Added_GetsTheNextTicketNumber()
        {
            var (status, body) = Send(HttpMethod.Post, "/api/timetickets/v1",
                "{\"timeKeeper\":\"JD\",\"date\":\"2026-12-02\",\"matterNum\":\"M1\",\"clientNum\":\"C1\",\"hours\":2.0,\"type\":\"BL\"}");

            Assert.Equal(HttpStatusCode.OK, status);
            // The seed already holds ticket 1, as the reads test expects, so the new ticket gets
            // 2.
            Assert.Equal(2, (int)body["model"]["ticketNum"]);
            Assert.Equal("U", (string)body["model"]["billingStatus"]); // unbilled by default
        }

        /// <summary>One read per controller group, against the seeded company (seed.sql).</summary>
        [Theory]
        [InlineData("/api/lawcode/v1/codetype/STATE", "New York")]
        [InlineData("/api/events/v1", "AA00201")]
        [InlineData("/api/lawcourt/v1", "Superior Court")]
        [InlineData("/api/timekeepers/v2", "\"timeKeepersInitials\":\"JD\"")]
        [InlineData("/api/lawEmails/v1", "AA00601")]
        [InlineData("/api/zip/v1/code/10001", "New York")]
        [InlineData("/api/timetickets/v1", "\"ticketNum\":1")]
        [InlineData("/api/setting/v1", "Firm Example LLP")]
        [InlineData("/api/contacts/filteredsql/v1", "Brown")]
        [InlineData("/api/events/filteredsql/v1", "Hearing")]
        [InlineData("/api/lawemails/filteredsql/v1", "Engagement letter")]
        [InlineData("/api/timetickets/filteredsql/v1", "Adams v. Brown")]
        [InlineData("/api/documents/filteredsql/v1", "Engagement letter.docx")]
        [InlineData("/api/matterext/v1", "\"clientName\":\"Ann Adams\"")]
        [InlineData("/api/MatterWithBalance/v1/clientnum/C1", "\"matterBalance\":270.0")]
        [InlineData("/api/InvoiceByMatter/v1/clientnum/C1", "\"invoiceBalance\":270.0")]
        [InlineData("/api/LastClientPayment/v1/matter/M1/client/C1", "\"amount\":\"50.00\"")]
        public void Reads_ByControllerGroup(string path, string expected)
        {
            // Each path must answer 200 with success true.
            var (status, body) = Send(HttpMethod.Get, path);

            Assert.True(status == HttpStatusCode.OK, body.ToString());
            Assert.True((bool)body["success"]);
            // The compact JSON must contain the expected text, which is either a plain value or a
            // quoted key and value fragment.
            Assert.Contains(expected, body.ToString(Newtonsoft.Json.Formatting.None));
        }
    }
}
