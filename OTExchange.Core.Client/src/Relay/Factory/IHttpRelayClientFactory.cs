/*
 * Builds an HTTP relay client asynchronously for the given authentication request.
 */
using System.Threading.Tasks;
using OTExchange.Common.ServiceModel.Authentication;

namespace OTExchange.Core.Client.Relay.Factory
{
    public interface IHttpRelayClientFactory
    {
        Task<IHttpRelayClient> CreateClientAsync(IAuthRequest license);
    }
}
