/*
 * Drives the OAuth service that the fixture starts, through its token endpoint and heartbeat
 * route, with one fixture and one static HttpClient shared by the class. PasswordGrant builds the
 * form from the seeded user and acr values, so each test varies only the password, customer id or
 * client. Token posts any form and returns the status with the parsed JSON. Refusals are checked
 * by status 400 and the OAuth error code or description.
 */
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Net.Http;
using LorraTia.Common;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LorraTia.Tests
{
    public class OAuthTests : IClassFixture<OAuthFixture>
    {
        private const string Client = "casestatusapiclient", Secret = "<case-status-api-client-secret>";
        private const string DbPath = @"C:\Abacus\Data";
        private readonly OAuthFixture fx;
        /// <summary>
        /// One client serves the whole class, because HttpClient is built to be reused across
        /// requests.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient();

        public OAuthTests(OAuthFixture fx) { this.fx = fx; }

        private (HttpStatusCode, JObject) Token(Dictionary<string, string> form)
        {
            HttpResponseMessage r = Http.PostAsync(fx.BaseAddress + "/connect/token", new FormUrlEncodedContent(form)).Result;
            // The body is parsed as JSON for every status, because refusals also answer with a
            // JSON error object.
            return (r.StatusCode, JObject.Parse(r.Content.ReadAsStringAsync().Result));
        }

        private (HttpStatusCode, JObject) PasswordGrant(string password, string customerId = OAuthFixture.CustomerId, string client = Client)
        {
            return Token(new Dictionary<string, string>
            {
                ["grant_type"] = "password", ["client_id"] = client, ["client_secret"] = Secret,
                ["scope"] = "openid offline_access LorraTiaScope", ["username"] = OAuthFixture.User, ["password"] = password,
                ["acr_values"] = "company:firm.example companyid:" + customerId + " enviro:test connxto:30 path:" + DbPath +
                    " ispostgres:true dbname:" + OAuthFixture.Db + " dbhost:127.0.0.1 dbport:5432 dbschema:" + OAuthFixture.Schema,
            });
        }

        [Fact]
        public void PasswordGrant_IssuesTokenWhoseClaimsDecryptToTheCompanyValues()
        {
            var (status, body) = PasswordGrant(OAuthFixture.Password);

            Assert.Equal(HttpStatusCode.OK, status);
            var jwt = new JwtSecurityToken((string)body["access_token"]);
            Assert.Equal(OAuthFixture.User, jwt.Subject);
            // The audience is the service's base address plus /resources, so it follows the free
            // port picked for each run.
            Assert.Equal(fx.BaseAddress + "/resources", jwt.Audiences.Single());
            string Claim(string type) => jwt.Claims.First(c => c.Type == type).Value.RemoveBlankSpaces();
            Assert.Equal("Jane", Claim("given_name"));
            Assert.Equal(OAuthFixture.Db, Claim("dbname"));
            Assert.Equal(OAuthFixture.CustomerId, Claim("companyId"));
            Assert.Equal(DbPath, Claim("dbPath")); // an acr value with a ':' in it stays whole
            // 1800 seconds is an access token lifetime of 30 minutes.
            Assert.Equal(1800, (int)body["expires_in"]);
        }

        [Fact]
        public void WrongPassword_IsRefused()
        {
            var (status, body) = PasswordGrant("wrong-pass");

            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Equal("invalid_grant", (string)body["error"]);
            // Contains is used instead of Equal because only this fragment of the description is
            // fixed.
            Assert.Contains("Incorrect password", (string)body["error_description"]);
        }

        [Fact]
        public void OtherCompanysCustomerId_IsRefused()
        {
            var (status, body) = PasswordGrant(OAuthFixture.Password, "CUST-999");

            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Contains("CustomerID does not match", (string)body["error_description"]);
        }

        [Fact]
        public void UnknownClient_IsRefused()
        {
            var (status, body) = PasswordGrant(OAuthFixture.Password, client: "nosuchclient");

            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Equal("invalid_client", (string)body["error"]);
        }

        [Fact]
        public void RefreshToken_GivesANewTokenOnce()
        {
            // The refresh token comes from the first grant, whose scope includes offline_access.
            string refresh = (string)PasswordGrant(OAuthFixture.Password).Item2["refresh_token"];
            var form = new Dictionary<string, string> { ["grant_type"] = "refresh_token", ["client_id"] = Client, ["client_secret"] = Secret, ["refresh_token"] = refresh };

            var (status, body) = Token(form);
            // The same refresh token is sent twice, and the second request is refused with 400, so
            // each refresh token works only once.
            var (again, _) = Token(form);

            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(OAuthFixture.User, new JwtSecurityToken((string)body["access_token"]).Subject);
            Assert.Equal(HttpStatusCode.BadRequest, again);
        }

        [Fact]
        public void Heartbeat_Answers()
        {
            string reply = Http.GetStringAsync(fx.BaseAddress + "/api/heartbeat/v2/quick").Result;

            Assert.Contains("OAuth is responding!", reply);
        }
    }
}
