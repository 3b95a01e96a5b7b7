/*
 * Holds the namespaces and resource lists from the most recent authentication response, copying
 * them into its own properties with AutoMapper. Initialize must supply the authentication client
 * before AuthenticateAsync is called. AuthenticateAsync awaits that client and then, under the
 * shared lock, clears every property and maps the response onto this object. Each property getter
 * and setter takes the same lock, and because that lock is reentrant, the mapping's setter calls
 * and IsAuthenticated's getter calls nest inside the outer lock without blocking. The lock guards
 * only the references, and the lists themselves are handed out as they are.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Common.Logging;
using OTExchange.Common.ServiceModel.Authentication;
using OTExchange.Common.ServiceModel.Azure;
using OTExchange.Core.Client.Authentication;
using OTExchange.Core.Client.Extensions;
using OTExchange.Core.Client.Queue;
using OTExchange.Core.Client.Relay;
using OTExchange.Core.Client.Transport;
using Ninject;

namespace OTExchange.Core.Client.Azure
{
    public class AzureResources : IAzureResources
    {
        /// <summary>
        /// One monitor shared by all properties and by AuthenticateAsync, so a reader waits until a
        /// whole refresh has been mapped.
        /// </summary>
        private readonly object sync = new object();
        private readonly IMapper mapper;
        private IAuthClient authClient;
        private string relayNamespace;
        private string serviceBusNamespace;
        private List<AzureRelayResource> relayResources;
        private List<AzureRelayResource> hybridConnectionResources;
        private List<AzureServiceBusResource> serviceBusResources;

        public List<AzureRelayResource> HybridConnectionResources
        {
            get
            {
                lock (sync)
                {
                    return hybridConnectionResources;
                }
            }
            set
            {
                lock (sync)
                {
                    hybridConnectionResources = value;
                }
            }
        }

        public bool IsAuthenticated
        {
            get
            {
                lock (sync)
                {
                    // False while any list is null; otherwise true only if no token expiry lies
                    // before now. E.g. a single token that expired one second ago makes the whole
                    // set unauthenticated.
                    return !(RelayResources?.Any(x => x.Token.ExpiresAtUtc < DateTime.UtcNow) ?? true) &&
                           !(ServiceBusResources?.Any(x => x.Token.ExpiresAtUtc < DateTime.UtcNow) ?? true) &&
                           !(HybridConnectionResources?.Any(x => x.Token.ExpiresAtUtc < DateTime.UtcNow) ?? true);
                }
            }
        }

        public string RelayNamespace
        {
            get
            {
                lock (sync)
                {
                    return relayNamespace;
                }
            }
            set
            {
                lock (sync)
                {
                    relayNamespace = value;
                }
            }
        }

        public List<AzureRelayResource> RelayResources
        {
            get
            {
                lock (sync)
                {
                    return relayResources;
                }
            }
            set
            {
                lock (sync)
                {
                    relayResources = value;
                }
            }
        }

        public string ServiceBusNamespace
        {
            get
            {
                lock (sync)
                {
                    return serviceBusNamespace;
                }
            }
            set
            {
                lock (sync)
                {
                    serviceBusNamespace = value;
                }
            }
        }

        public List<AzureServiceBusResource> ServiceBusResources
        {
            get
            {
                lock (sync)
                {
                    return serviceBusResources;
                }
            }
            set
            {
                lock (sync)
                {
                    serviceBusResources = value;
                }
            }
        }

        public AzureResources(IMapper mapper)
        {
            this.mapper = mapper;
        }

        public async Task AuthenticateAsync()
        {
            // Awaited outside the lock because a C# lock block cannot contain await; only the copy
            // into this object is locked.
            var response = await authClient.AuthenticateAsync();
            lock (sync)
            {
                // Clearing first means any property the mapping leaves unset ends up null instead
                // of keeping the previous response's value.
                HybridConnectionResources = null;
                RelayResources = null;
                ServiceBusResources = null;
                RelayNamespace = null;
                ServiceBusNamespace = null;

                mapper.Map(response, this);
            }
        }

        public void Initialize(IAuthClient authClient)
        {
            lock (sync)
            {
                this.authClient = authClient;
            }
        }
    }
}
