// Stand-in for bearer-token validation against the token server (not served), written from
// 029's caller: app.UseIdentityServerBearerTokenAuthentication(new
// IdentityServerBearerTokenAuthenticationOptions { Authority, RequiredScopes }).
// At registration it reads {Authority}/.well-known/openid-configuration and its jwks_uri (a
// failure throws, so the host's Startup fails). Per request it reads "Authorization: Bearer",
// validates the JWT (issuer, audience {issuer}/resources, lifetime, signature) with the served
// JWT handler and its default inbound claim mapping, and sets the request's principal. A token
// without any of the required scopes gets 403; a missing or invalid token passes on with no
// principal, so [Authorize] answers 401.
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using IdentityServer3.AccessTokenValidation;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json.Linq;

namespace IdentityServer3.AccessTokenValidation
{
    public class IdentityServerBearerTokenAuthenticationOptions
    {
        /// <summary>Base address of the token server.</summary>
        public string Authority { get; set; }
        /// <summary>A token must carry at least one of these scopes.</summary>
        public IEnumerable<string> RequiredScopes { get; set; } = Enumerable.Empty<string>();
    }

    internal sealed class BearerTokenValidator : DelegatingHandler
    {
        private readonly TokenValidationParameters parameters;
        private readonly List<string> requiredScopes;

        public BearerTokenValidator(IdentityServerBearerTokenAuthenticationOptions options)
        {
            if (string.IsNullOrWhiteSpace(options?.Authority)) throw new ArgumentException("Authority is not set.");
            requiredScopes = (options.RequiredScopes ?? Enumerable.Empty<string>()).ToList();

            string authority = options.Authority.TrimEnd('/');
            using (var http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) })
            {
                JObject discovery = JObject.Parse(http.GetStringAsync(authority + "/.well-known/openid-configuration").GetAwaiter().GetResult());
                string issuer = (string)discovery["issuer"];
                JObject jwks = JObject.Parse(http.GetStringAsync((string)discovery["jwks_uri"]).GetAwaiter().GetResult());
                var keys = new List<SecurityKey>();
                foreach (JObject key in jwks["keys"] ?? new JArray())
                {
                    var x5c = key["x5c"] as JArray;
                    if (x5c != null && x5c.Count > 0)
                        keys.Add(new X509SecurityKey(new X509Certificate2(Convert.FromBase64String((string)x5c[0]))) { KeyId = (string)key["kid"] });
                    else
                        keys.Add(new JsonWebKey(key.ToString()));
                }
                parameters = new TokenValidationParameters
                {
                    ValidIssuer = issuer,
                    ValidAudience = issuer + "/resources",
                    IssuerSigningKeys = keys,
                    ValidateLifetime = true,
                    RequireSignedTokens = true,
                };
            }
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var auth = request.Headers.Authorization;
            if (auth != null && auth.Scheme.Equals("Bearer", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(auth.Parameter))
            {
                ClaimsPrincipal principal = null;
                try
                {
                    principal = new JwtSecurityTokenHandler().ValidateToken(auth.Parameter, parameters, out SecurityToken validated);
                }
                catch (Exception)
                {
                    // An invalid token leaves the request anonymous.
                }

                if (principal != null)
                {
                    if (requiredScopes.Count > 0 && !principal.FindAll("scope").Any(c => requiredScopes.Contains(c.Value)))
                        return new HttpResponseMessage(HttpStatusCode.Forbidden) { RequestMessage = request };
                    var context = request.GetRequestContext();
                    if (context != null) context.Principal = principal;
                    Thread.CurrentPrincipal = principal;
                }
            }
            return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }
    }
}

namespace Owin
{
    public static class IdentityServerBearerTokenValidationAppBuilderExtensions
    {
        public static IAppBuilder UseIdentityServerBearerTokenAuthentication(this IAppBuilder app, IdentityServerBearerTokenAuthenticationOptions options)
        {
            return app.Use(new BearerTokenValidator(options));
        }
    }
}
