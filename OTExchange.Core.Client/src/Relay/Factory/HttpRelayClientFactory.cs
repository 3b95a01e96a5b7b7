/*
 * Hands out one relay client per license hash code, shared across all factory instances. On a miss
 * it takes an authenticated client from the authentication cache, builds and authenticates Azure
 * resources from it, and initializes a new relay client with them before caching it.
 */
using OTExchange.Common.ServiceModel.Authentication;
using OTExchange.Core.Client.Authentication.Cache;
using OTExchange.Core.Client.Azure;
using OTExchange.ServiceModel.Http.Requests;

using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace OTExchange.Core.Client.Relay.Factory {
    public class HttpRelayClientFactory : IHttpRelayClientFactory {
        /// <summary>
        /// Static, so all factory instances share it; Dictionary is not thread-safe, so every
        /// access is made under a lock on it.
        /// </summary>
        private static Dictionary<int, IHttpRelayClient> cache = new Dictionary<int, IHttpRelayClient>();

        private readonly IAuthenticationCache authCache;
        private readonly Func<IHttpRelayClient> clientFactory;
        private readonly Func<IAzureResources> resourceFactory;
        
        public HttpRelayClientFactory(IAuthenticationCache authCache, Func<IAzureResources> resourceFactory, Func<IHttpRelayClient> clientFactory)
        {
            this.authCache = authCache;
            this.resourceFactory = resourceFactory;
            this.clientFactory = clientFactory;
        }
        
        public async Task<IHttpRelayClient> CreateClientAsync(IAuthRequest authRequest)
        {
            // The key is the hash code alone, so licenses with equal hash codes map to the same
            // client.
            var key = authRequest.license.GetHashCode();

            bool cached;
            lock(cache) { cached = cache.ContainsKey(key); }

            if(!cached)
            {
                var authClient =
                    await authCache.GetClientAsync(authRequest);

                var resources = resourceFactory();
                resources.Initialize(authClient);

                await resources.AuthenticateAsync(); 

                var client = clientFactory();
                client.Initialize(resources);

                // Two concurrent misses can each build a client. The re-check keeps only the first
                // one stored, and the final lookup gives both callers that stored client.
                lock(cache)
                {
                    if(!cache.ContainsKey(key))
                        cache.Add(key, client);
                }
            }

            lock(cache) { return cache[key]; }
        }
        
    }
}
