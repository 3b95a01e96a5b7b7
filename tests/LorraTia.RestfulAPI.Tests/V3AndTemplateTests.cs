/*
 * Compares the v3 client-portal lists with their v1 forms, and checks the matter template and a
 * matter's save in both versions. The theory reads each pair with one token, either the default or
 * the mobile client's, and compares sorted uids and local timestamps so row order doesn't matter.
 * The list routes are also checked through their paging POST. The template test adds and updates a
 * matter through v3 and reads it back through both versions.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LorraTia.RestfulAPI.Tests
{
    /// <summary>The v3 client-portal lists answer as their v1 forms; the matter template in v1 and v3.</summary>
    public partial class ApiTests
    {
        /// <summary>Each v3 list (and its paging form) against its v1 form, as the client the route serves.</summary>
        [Theory]
        [InlineData("events/filteredsql/v3", "events/filteredsql/v1", false)]
        [InlineData("matters/filteredsql/v3", "matters/filteredsql/v1", false)]
        [InlineData("matters/mobile/v3", "matters/mobile/v1", true)]
        [InlineData("matters/filteredsql/v3/AA00301", "matters/filteredsql/v1/AA00301", false)]
        public void V3List_AnswersAsItsV1Form(string v3, string v1, bool mobile)
        {
            string token = mobile ? fx.Token("mobileclient", "<mobile-client-secret>") : fx.Token();
            JToken Rows(HttpMethod method, string path, string json = null)
            {
                var (status, body) = Send(method, "/api/" + path, json, token: token);
                Assert.True(status == HttpStatusCode.OK, path + ": " + body);
                JToken model = body["model"];
                // A single-record route answers with an object, not an array; wrapping it lets one
                // comparison serve both kinds.
                return model is JArray ? model : new JArray(model);
            }
            string[] Values(JToken rows, string key = "uid") => rows.Select(m => (string)m[key]).OrderBy(s => s).ToArray();

            JToken old = Rows(HttpMethod.Get, v1), got = Rows(HttpMethod.Get, v3);

            // An empty v1 result would let the equality checks pass with nothing compared, so at
            // least one row is required.
            Assert.NotEmpty(old);
            Assert.Equal(Values(old), Values(got));
            Assert.Equal(Values(old, "calcTimeStampLocal"), Values(got, "calcTimeStampLocal"));
            // Routes that end in a matter uid have no paging form, so only the lists are paged; a
            // page of 50 must hold every row for the uids to match.
            if (!v3.Contains("/AA"))
                Assert.Equal(Values(old), Values(Rows(HttpMethod.Post, v3 + "/paging", "{\"pageNum\":1,\"recordsPerPage\":50}")));
        }

        /// <summary>Both templates answer (their defaults stamped in the style matters are saved in); a matter added, changed and read through v3.</summary>
        [Fact]
        public void MatterTemplate_Answers_InV1AndV3_AsMattersAreSaved()
        {
            var (v1, template1) = Send(HttpMethod.Get, "/api/matters/v1/InsertUpdateTemplate");
            var (v3, template3) = Send(HttpMethod.Get, "/api/matters/v3/InsertUpdateTemplate");
            var (status, body) = Send(HttpMethod.Post, "/api/matters/v3", "{\"matter\":\"Hall v. Quinn\",\"caseNum\":\"M7\",\"attorney\":\"JD\",\"caseCode\":\"LIT\"}");
            Assert.True(status == HttpStatusCode.OK, body.ToString());
            string uid = (string)body["model"]["uid"];
            var (putStatus, put) = Send(HttpMethod.Put, "/api/matters/v3/" + uid, "{\"matter\":\"Hall v. Quinn (won)\",\"caseNum\":\"M7\",\"attorney\":\"JD\",\"caseCode\":\"LIT\"}");

            Assert.True(v1 == HttpStatusCode.OK, template1.ToString());
            Assert.True(v3 == HttpStatusCode.OK, template3.ToString());
            Assert.True(putStatus == HttpStatusCode.OK, put.ToString());
            Assert.Equal((string)template1["model"]["opened"], (string)template3["model"]["opened"]); // today, the default
            // The 14 characters are the yyyyMMddHHmmss parts: 4 + 2 + 2 + 2 + 2 + 2.
            Assert.Equal(14, ((string)put["model"]["timeStamp"]).Length); // yyyyMMddHHmmss, the style matters are saved in
            Assert.Equal("Hall v. Quinn (won)", (string)Send(HttpMethod.Get, "/api/matters/v3/" + uid).Item2["model"]["matter"]);
            Assert.Equal("Hall v. Quinn (won)", (string)Send(HttpMethod.Get, "/api/matters/v1/" + uid).Item2["model"]["matter"]);
        }
    }
}
