// Stand-in for the IdentityServer3 models (IdentityServer3.Core.Models), written from 016's
// callers: scopes, clients, secrets and the contexts its user service receives.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;

namespace IdentityServer3.Core
{
    public static class Constants
    {
        public static class ClaimTypes
        {
            public const string Subject = "sub";
            public const string Name = "name";
            public const string GivenName = "given_name";
            public const string FamilyName = "family_name";
            public const string Email = "email";
            public const string Role = "role";
            public const string AuthenticationMethod = "amr";
            public const string IdentityProvider = "idp";
            public const string AuthenticationTime = "auth_time";
        }
    }
}

namespace IdentityServer3.Core.Models
{
    public enum ScopeType { Identity, Resource }
    public enum Flows { ResourceOwner }
    public enum AccessTokenType { Jwt }
    public enum TokenExpiration { Absolute }

    public class ScopeClaim
    {
        public ScopeClaim(string name, bool alwaysInclude = false)
        {
            Name = name;
            AlwaysIncludeInIdToken = alwaysInclude;
        }
        public string Name { get; set; }
        public bool AlwaysIncludeInIdToken { get; set; }
    }

    public class Scope
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public ScopeType Type { get; set; } = ScopeType.Resource;
        /// <summary>Every claim the user service issues goes into tokens for this scope.</summary>
        public bool IncludeAllClaimsForUser { get; set; }
        public bool Emphasize { get; set; }
        public IEnumerable<ScopeClaim> Claims { get; set; } = new List<ScopeClaim>();
    }

    public static class StandardScopes
    {
        public static Scope OpenId => new Scope { Name = "openid", Type = ScopeType.Identity, Claims = new List<ScopeClaim> { new ScopeClaim(Constants.ClaimTypes.Subject, true) } };
        public static Scope Profile => new Scope
        {
            Name = "profile",
            Type = ScopeType.Identity,
            Claims = new List<ScopeClaim> { new ScopeClaim(Constants.ClaimTypes.Name), new ScopeClaim(Constants.ClaimTypes.GivenName), new ScopeClaim(Constants.ClaimTypes.FamilyName) }
        };
        /// <summary>Asking for it gets a refresh token, where the client allows it.</summary>
        public static Scope OfflineAccess => new Scope { Name = "offline_access", Type = ScopeType.Resource };
    }

    public class Secret
    {
        /// <summary>The stored value: for client secrets, the SHA-256 of the secret (see Sha256()).</summary>
        public Secret(string value) { Value = value; }
        public string Value { get; set; }
    }

    public static class HashExtensions
    {
        /// <summary>Base64 of the SHA-256 of the UTF-8 text: how client secrets are stored and compared.</summary>
        public static string Sha256(this string input)
        {
            if (string.IsNullOrEmpty(input)) return string.Empty;
            using (SHA256 sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(input)));
        }
    }

    public class Client
    {
        public string ClientId { get; set; }
        public List<Secret> ClientSecrets { get; set; } = new List<Secret>();
        public string ClientName { get; set; }
        public Flows Flow { get; set; }
        public List<string> AllowedScopes { get; set; } = new List<string>();
        public List<string> AllowedCorsOrigins { get; set; } = new List<string>();
        public bool Enabled { get; set; } = true;
        /// <summary>Seconds.</summary>
        public int AccessTokenLifetime { get; set; } = 3600;
        public AccessTokenType AccessTokenType { get; set; } = AccessTokenType.Jwt;
        /// <summary>Seconds a refresh token lives from its first issue.</summary>
        public int AbsoluteRefreshTokenLifetime { get; set; } = 2592000;
        public TokenExpiration RefreshTokenExpiration { get; set; } = TokenExpiration.Absolute;
    }

    public class AuthenticateResult
    {
        public AuthenticateResult(string errorMessage)
        {
            if (string.IsNullOrWhiteSpace(errorMessage)) throw new ArgumentNullException(nameof(errorMessage));
            ErrorMessage = errorMessage;
        }

        public AuthenticateResult(string subject, string name, IEnumerable<Claim> claims = null)
        {
            if (string.IsNullOrWhiteSpace(subject)) throw new ArgumentNullException(nameof(subject));
            var all = new List<Claim>
            {
                new Claim(Constants.ClaimTypes.Subject, subject),
                new Claim(Constants.ClaimTypes.Name, name ?? subject),
                new Claim(Constants.ClaimTypes.AuthenticationMethod, "password"),
                new Claim(Constants.ClaimTypes.IdentityProvider, "idsrv"),
                new Claim(Constants.ClaimTypes.AuthenticationTime, DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(), ClaimValueTypes.Integer64),
            };
            if (claims != null) all.AddRange(claims.Where(c => c.Type != Constants.ClaimTypes.Subject && c.Type != Constants.ClaimTypes.Name));
            User = new ClaimsPrincipal(new ClaimsIdentity(all, "idsrv", Constants.ClaimTypes.Name, Constants.ClaimTypes.Role));
        }

        public ClaimsPrincipal User { get; }
        public string ErrorMessage { get; }
        public bool IsError => ErrorMessage != null;
    }

    public class SignInMessage
    {
        public string ClientId { get; set; }
        public List<string> AcrValues { get; set; } = new List<string>();
    }

    public class LocalAuthenticationContext
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public SignInMessage SignInMessage { get; set; }
        public AuthenticateResult AuthenticateResult { get; set; }
    }

    public class ProfileDataRequestContext
    {
        public ClaimsPrincipal Subject { get; set; }
        public Client Client { get; set; }
        /// <summary>Claim types the token asks for; all of them when AllClaimsRequested.</summary>
        public IEnumerable<string> RequestedClaimTypes { get; set; }
        public bool AllClaimsRequested { get; set; }
        public IEnumerable<Claim> IssuedClaims { get; set; } = Enumerable.Empty<Claim>();
    }

    public class IsActiveContext
    {
        public IsActiveContext(ClaimsPrincipal subject, Client client)
        {
            Subject = subject;
            Client = client;
            IsActive = true;
        }
        public ClaimsPrincipal Subject { get; }
        public Client Client { get; }
        public bool IsActive { get; set; }
    }
}
