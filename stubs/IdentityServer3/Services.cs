// Stand-in for the IdentityServer3 services 016 names: the user service it derives from,
// the CORS policy service and its in-memory form, and GetSubjectId.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading.Tasks;
using IdentityServer3.Core.Models;

namespace IdentityServer3.Core.Services
{
    public interface IUserService
    {
        Task AuthenticateLocalAsync(LocalAuthenticationContext context);
        Task GetProfileDataAsync(ProfileDataRequestContext context);
        Task IsActiveAsync(IsActiveContext context);
    }

    public interface ICorsPolicyService
    {
        Task<bool> IsOriginAllowedAsync(string origin);
    }
}

namespace IdentityServer3.Core.Services.Default
{
    /// <summary>A user service that signs no one in, issues no claims and leaves every subject active.</summary>
    public abstract class UserServiceBase : IUserService
    {
        public virtual Task AuthenticateLocalAsync(LocalAuthenticationContext context) => Task.FromResult(0);
        public virtual Task GetProfileDataAsync(ProfileDataRequestContext context) => Task.FromResult(0);
        public virtual Task IsActiveAsync(IsActiveContext context) => Task.FromResult(0);
    }
}

namespace IdentityServer3.Core.Services.InMemory
{
    /// <summary>Allows an origin listed in any client's AllowedCorsOrigins.</summary>
    public class InMemoryCorsPolicyService : ICorsPolicyService
    {
        private readonly IEnumerable<Client> clients;

        public InMemoryCorsPolicyService(IEnumerable<Client> clients)
        {
            this.clients = clients ?? Enumerable.Empty<Client>();
        }

        public Task<bool> IsOriginAllowedAsync(string origin)
        {
            bool allowed = !string.IsNullOrWhiteSpace(origin) && clients
                .SelectMany(c => c.AllowedCorsOrigins ?? new List<string>())
                .Any(o => string.Equals(o?.Trim().TrimEnd('/'), origin.Trim().TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
            return Task.FromResult(allowed);
        }
    }
}

namespace IdentityServer3.Core.Extensions
{
    public static class PrincipalExtensions
    {
        /// <summary>The "sub" claim of the principal, or null when it has none.</summary>
        public static string GetSubjectId(this IPrincipal principal)
        {
            return (principal as ClaimsPrincipal)?.FindFirst(Constants.ClaimTypes.Subject)?.Value;
        }
    }
}
