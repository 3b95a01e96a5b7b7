/*
 * Keeps one authentication client per license hash and returns it authenticated. The client is
 * created on first request from the injected factory and initialised with that first request. The
 * dictionary itself is the store: SyncRoot guards creation and lookup, while AuthGate serialises
 * the network authentication step across all clients, not per client.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using OTExchange.Common.ServiceModel.Authentication;
using OTExchange.Core.Client.Relay.Factory;

namespace OTExchange.Core.Client.Authentication.Cache
{
    public class AuthenticationCache : Dictionary<int, IAuthClient>, IAuthenticationCache
    {
        private readonly object SyncRoot = new object();
        private readonly SemaphoreSlim AuthGate = new SemaphoreSlim(1, 1);
        readonly Func<IAuthClient> authClientFactory;

        public AuthenticationCache(Func<IAuthClient> authClientFactory)
        {
            this.authClientFactory = authClientFactory;
        }

        public async Task<IAuthClient> GetClientAsync(IAuthRequest authRequest)
        {
            // Keyed by the license's hash code, so a later request with an equal hash gets the
            // client that was initialised with the earliest request.
            var clientHash = authRequest.license.GetHashCode();

            // Creation and the read are locked. Authentication is serialised by a separate gate,
            // so only one caller authenticates a given client.
            IAuthClient ret;
            lock (SyncRoot)
            {
                if (!ContainsKey(clientHash))
                {
                    var authClient = authClientFactory.Invoke();
                    authClient.Initialize(authRequest);
                    Add(clientHash, authClient);
                }

                ret = this[clientHash];
            }

            if (!ret.IsAuthenticated)
            {
                await AuthGate.WaitAsync();
                try
                {
                    // Checked again after the gate is acquired, so a caller that waited while
                    // another caller authenticated finds the client fresh and skips a second
                    // request.
                    if (!ret.IsAuthenticated)
                        await ret.AuthenticateAsync();
                }
                finally
                {
                    AuthGate.Release();
                }
            }
            return ret;
        }
    }
}
