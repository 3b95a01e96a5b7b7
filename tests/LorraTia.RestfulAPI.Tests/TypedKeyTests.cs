/*
 * Creates a portal user and reads it back by the numeric pk the create returned, placed in the
 * route as text, so the route must parse that text into the key's type. The read returns the
 * stored email and masks the password as five asterisks.
 */
using System.Net;
using System.Net.Http;
using Xunit;

namespace LorraTia.RestfulAPI.Tests
{
    /// <summary>A key whose type the domain declares (the portal user's pk), read by the route's text.</summary>
    public partial class ApiTests
    {
        [Fact]
        public void PortalUser_Created_ThenReadByItsKey()
        {
            var (created, user) = Send(HttpMethod.Post, "/api/userClients/v1",
                "{\"contactUid\":\"AA00101\",\"firstName\":\"Ann\",\"lastName\":\"Adams\",\"email\":\"ann@client.example\",\"webPassword\":\"Portal-Pass-1\",\"accessLevel\":\"CLIENT\"}");
            var (status, one) = Send(HttpMethod.Get, "/api/userClients/v1/" + (long)user["model"]["pk"]);

            Assert.Equal(HttpStatusCode.OK, created);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal("ann@client.example", (string)one["model"]["email"]);
            Assert.Equal("*****", (string)one["model"]["webPassword"]);
        }
    }
}
