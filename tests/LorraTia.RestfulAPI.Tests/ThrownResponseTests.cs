using System.Net;
using System.Net.Http;
using Xunit;

namespace LorraTia.RestfulAPI.Tests
{
    /// <summary>An error response an action throws reaches the client as thrown, not remade by the action's own catch.</summary>
    public partial class ApiTests
    {
        [Fact]
        public void PortalMatters_NoneMatching_Is404WithInfo()
        {
            var (status, body) = Send(HttpMethod.Post, "/api/matters/filteredsql/v1/paging",
                "{\"pageNum\":1,\"recordsPerPage\":10,\"complexFilters\":[{\"fieldName\":\"caseNum\",\"filterValue\":\"M8\",\"operation\":\"=\"}]}");

            Assert.True(status == HttpStatusCode.NotFound, body.ToString());
            Assert.NotNull(body["message"]["error"]["info"]); // the "Info" error (keys are sent camel-cased)
            Assert.Null(body["message"]["error"]["apiError"]);
        }

        [Fact]
        public void TicketProcessing_ByAnAppItDoesNotServe_Is500()
        {
            var (status, body) = Send(HttpMethod.Post, "/api/timetickets/v1/processing",
                "{\"timeTicket\":{\"timeKeeper\":\"JD\",\"date\":\"2026-12-03\",\"matterNum\":\"M1\",\"clientNum\":\"C1\",\"hours\":1.0,\"type\":\"BL\"}}",
                token: fx.Token("mobileclient", "<mobile-client-secret>")); // the route serves the client-portal app only

            Assert.True(status == HttpStatusCode.InternalServerError, body.ToString());
            Assert.NotNull(body["message"]["error"]["initializationError"]);
            Assert.Null(body["message"]["error"]["apiError"]);
        }
    }
}
