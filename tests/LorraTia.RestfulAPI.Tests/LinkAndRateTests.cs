/*
 * Adds two matter/contact links as the mobile client, one with a description and one without, then
 * reads each back by the uid its add returned. The description that was sent is kept, and a
 * missing one is filled in from the link type. The rate test posts the same ticket with and
 * without an empty extraFields object and expects the same rate either way.
 */
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LorraTia.RestfulAPI.Tests
{
    /// <summary>A matter/contact link's description on add, and a ticket's rate worked out without extraFields.</summary>
    public partial class ApiTests
    {
        [Fact]
        public void Link_Added_KeepsTheDescriptionSent_OrGetsTheLawCodesText()
        {
            string token = fx.Token("mobileclient", "<mobile-client-secret>"); // links are added by the mobile, PS and case-status apps
            (HttpStatusCode, JToken) As(HttpMethod method, string path, string json = null) => Send(method, path, json, token: token);

            var (status, sent) = As(HttpMethod.Post, "/api/matterToContactxRefs/v1", "{\"matteruid\":\"AA00302\",\"contactuid\":\"AA00102\",\"type\":\"WITNESS\",\"description\":\"Saw the signing\"}");
            var (plainStatus, plain) = As(HttpMethod.Post, "/api/matterToContactxRefs/v1", "{\"matteruid\":\"AA00303\",\"contactuid\":\"AA00102\",\"type\":\"WITNESS\"}");

            Assert.True(status == HttpStatusCode.OK, sent.ToString());
            Assert.True(plainStatus == HttpStatusCode.OK, plain.ToString());
            Assert.Equal("Saw the signing", (string)As(HttpMethod.Get, "/api/matterToContactxRefs/v1/" + (string)sent["model"]["uid"]).Item2["model"]["description"]);
            // No description was sent, so the stored one is the law codes text for the type
            // WITNESS.
            Assert.Equal("Witness", (string)As(HttpMethod.Get, "/api/matterToContactxRefs/v1/" + (string)plain["model"]["uid"]).Item2["model"]["description"]);
        }

        [Fact]
        public void TicketRate_WorkedOut_WithOrWithoutExtraFields()
        {
            const string ticket = "\"timeTicket\":{\"timeKeeper\":\"JD\",\"date\":\"2026-12-03\",\"matterNum\":\"M1\",\"clientNum\":\"C1\",\"activityCode\":\"RES\",\"hours\":1.0,\"type\":\"BL\"}";
            var (status, body) = Send(HttpMethod.Post, "/api/timetickets/v1/processing", "{" + ticket + "}");
            var (withStatus, with) = Send(HttpMethod.Post, "/api/timetickets/v1/processing", "{" + ticket + ",\"extraFields\":{}}");

            Assert.True(status == HttpStatusCode.OK, body.ToString());
            Assert.True(withStatus == HttpStatusCode.OK, with.ToString());
            // Both forms must give a rate of 175, so a missing extraFields object is created in
            // the response and not skipped.
            Assert.Equal(175m, (decimal)with["model"]["extraFields"]["timeKeeperRate"]);
            Assert.Equal(175m, (decimal)body["model"]["extraFields"]["timeKeeperRate"]);
        }
    }
}
