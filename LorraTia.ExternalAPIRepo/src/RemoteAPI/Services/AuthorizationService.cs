/*
 * Fetches an access token by posting the stored credentials to Settings.TokenUrl as a URL-encoded
 * form. GetToken builds the form from the injected JwtTokenCreds and sends it with a new
 * HttpClient. A non-success reply becomes an UnauthorizedAccessException that carries the reply
 * body. On success, the reply is parsed as JwtToken and its access_token is written into the
 * passed Settings, so later requests that use the same Settings object send the new token.
 * Repository and RepositoryCRUD call GetToken after a first 401 response.
 */
using LorraTia.ExternalAPIRepo.RemoteAPI.Models;
using Newtonsoft.Json;

using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace LorraTia.ExternalAPIRepo.RemoteAPI.Services
{
    /// <summary>
    /// Provide a token for the remote API
    /// </summary>
    public class AuthorizationService : IAuthorizationService
    {
        private JwtTokenCreds jwtTokenCreds { get; set;}

        public AuthorizationService(JwtTokenCreds _jwtTokenCreds)
        {
            jwtTokenCreds = _jwtTokenCreds;
        }

        public async Task<JwtToken> GetToken(Settings settings, ILog log = null)
        {
            var httpClient = new HttpClient();

            var formData = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>
            {
                new System.Collections.Generic.KeyValuePair<string, string>("client_id", jwtTokenCreds.client_id),
                new System.Collections.Generic.KeyValuePair<string, string>("client_secret", jwtTokenCreds.client_secret),
                new System.Collections.Generic.KeyValuePair<string, string>("grant_type", jwtTokenCreds.grant_type),
                new System.Collections.Generic.KeyValuePair<string, string>("scope", jwtTokenCreds.scope),
                new System.Collections.Generic.KeyValuePair<string, string>("username", jwtTokenCreds.username),
                new System.Collections.Generic.KeyValuePair<string, string>("password", jwtTokenCreds.password),
                new System.Collections.Generic.KeyValuePair<string, string>("acr_values", jwtTokenCreds.acr_values)

            };

            var form = new FormUrlEncodedContent(formData);

            var tokenUrl = settings.TokenUrl;
            var response = httpClient.PostAsync(tokenUrl, form);
            // Wait blocks the calling thread until the POST completes. A network failure here
            // surfaces wrapped in an AggregateException.
            response.Wait();
            var result = response.Result;



            string content = await result.Content.ReadAsStringAsync();

            if (!result.IsSuccessStatusCode)
            {
                throw new UnauthorizedAccessException("There was a problem communicating with the Remote API Auth service. " + content);
            }

            var rslt = JsonConvert.DeserializeObject<JwtToken>(content);
            // The token is stored before it is returned, so the caller's Settings already holds it
            // even if the caller ignores the result.
            settings.Token = rslt.access_token;
            return rslt;
        }
    }
}
