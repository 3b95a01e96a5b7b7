/*
 * Exposes the per-license client store as a dictionary plus an async lookup that returns an
 * authenticated client.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using OTExchange.Common.ServiceModel.Authentication;

namespace OTExchange.Core.Client.Authentication.Cache
{
    public interface IAuthenticationCache : IDictionary<int, IAuthClient>
    {
        Task<IAuthClient> GetClientAsync(IAuthRequest licenseReques);
    }
}
