/*
 * Exercises the REST client against services started by ApiFixture. Each test builds fresh
 * Settings from the fixture's addresses and an AuthorizationService for the fixture's user.
 * GetToken stores the token into the Settings it is given, and the Repository uses that token.
 * Async results are taken with .Result, so failures surface as AggregateException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorraTia.ExternalAPIRepo.RemoteAPI.Models;
using LorraTia.ExternalAPIRepo.RemoteAPI.Services;
using LorraTia.RestfulAPI.Tests;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LorraTia.ExternalAPIRepo.Tests
{
    /// <summary>The REST client against the running services, signed in as the case-status app.</summary>
    public class RepositoryTests : IClassFixture<ApiFixture>
    {
        private readonly ApiFixture fx;

        public RepositoryTests(ApiFixture fx) { this.fx = fx; }

        /// <summary>
        /// Builds a new Settings on each call, so no test starts with another test's token.
        /// </summary>
        private Settings Settings() => new Settings { RestApiUrl = fx.ApiAddress, TokenUrl = fx.OAuthAddress + "/connect/token" };

        /// <summary>
        /// Builds a password-grant credential for the fixture user; one test passes a wrong
        /// password to check that it is refused.
        /// </summary>
        private static AuthorizationService Auth(string password) => new AuthorizationService(new JwtTokenCreds("casestatusapiclient", "<case-status-api-client-secret>",
            "password", "openid offline_access LorraTiaScope", ApiFixture.User, password, ApiFixture.AcrValues));

        [Fact]
        public void Token_ThenWhoAmI_AndAGenericRead()
        {
            Settings settings = Settings();
            JwtToken token = Auth(ApiFixture.Password).GetToken(settings).Result;
            var repository = new Repository(Auth(ApiFixture.Password));

            var me = repository.GetAsync<JSResponse<JObject>>(UriUtil.CombineUri(settings.RestApiUrl, "api/user/v1"), settings).Result;
            var matters = repository.GetAllAsync_v2<List<JObject>>(UriUtil.CombineUri(settings.RestApiUrl, "api/matters/v2"), settings).Result;

            // GetToken wrote its token into the Settings it was given.
            Assert.Equal(token.access_token, settings.Token);
            Assert.Equal(ApiFixture.User, (string)me.model["webuser"]["webUserID"]);
            // Case numbers are sorted before comparing, so the order the service returns them in
            // doesn't matter.
            Assert.Equal(new[] { "M1", "M2", "M3" }, matters.model.Select(m => (string)m["matter"]["caseNum"]).OrderBy(c => c));
        }

        [Fact]
        public void ARead_WithoutAToken_GetsOneOnThe401AndRetries()
        {
            Settings settings = Settings();

            // No token has been fetched yet, so this read only succeeds if the repository obtains
            // one after the 401 and retries.
            var contacts = new Repository(Auth(ApiFixture.Password)).GetAllAsync_v2<List<JObject>>(UriUtil.CombineUri(settings.RestApiUrl, "api/contacts/v1"), settings).Result;

            // The token fetched for the retry is left in settings.
            Assert.False(string.IsNullOrEmpty(settings.Token));
            Assert.Equal(2, contacts.model.Count);
        }

        [Fact]
        public void ResetUserViewModel_ThroughTheUserService()
        {
            Settings settings = Settings();
            // Fetches a token first, so the update is sent with it.
            Auth(ApiFixture.Password).GetToken(settings).Wait();

            JSResponse<string> reply = new UserViewModelService().UpdateUserViewModel(settings, ApiFixture.CustomerId, ApiFixture.User, new RepositoryCRUD(Auth(ApiFixture.Password))).Result;

            Assert.True(reply.success);
        }

        [Fact]
        public void WrongPassword_IsRefusedAToken()
        {
            // .Result wraps the task's exception in an AggregateException; the inner exception is
            // the refusal.
            var e = Assert.Throws<AggregateException>(() => Auth("wrong-pass").GetToken(Settings()).Result);

            Assert.IsType<UnauthorizedAccessException>(e.InnerException);
        }
    }
}
