using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using OTExchange.Common.ServiceModel.Authentication;
using OTExchange.Core.Client.Relay.Factory;

namespace OTExchange.Core.Client.Authentication.Cache
{
    /// <summary>
    /// One auth client per license hash. Two distinct licenses with equal hashes would share a
    /// client.
    /// </summary>
    public class AuthenticationCache : Dictionary<int, IAuthClient>, IAuthenticationCache
    {
        private readonly object SyncRoot = new object();
        readonly Func<IAuthClient> authClientFactory;

        public AuthenticationCache(Func<IAuthClient> authClientFactory)
        {
            this.authClientFactory = authClientFactory;
        }

        public async Task<IAuthClient> GetClientAsync(IAuthRequest authRequest)
        {
            var clientHash = authRequest.license.GetHashCode();

            // Only creation is locked. The read and the authentication run outside the lock, so
            // two callers may both authenticate the same client.
            lock (SyncRoot)
            if (!ContainsKey(clientHash))
            {
                var authClient = authClientFactory.Invoke();
                // Initialize runs before the client is published to the dictionary.
                authClient.Initialize(authRequest);
                Add(clientHash, authClient);
            }

            var ret = this[clientHash];
            if (!ret.IsAuthenticated)
                await ret.AuthenticateAsync();
            return ret;
        }
    }
}
