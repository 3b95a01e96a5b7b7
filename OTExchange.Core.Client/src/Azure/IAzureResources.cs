/*
 * Contract for the shared store of namespaces and resource lists from authentication: Initialize
 * gives it the client, AuthenticateAsync refreshes the values, and IsAuthenticated tells whether
 * they are present and unexpired.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using OTExchange.Common.ServiceModel.Azure;
using OTExchange.Core.Client.Authentication;

namespace OTExchange.Core.Client.Azure
{
    public interface IAzureResources
    {
        List<AzureRelayResource> HybridConnectionResources { get; set; }
        bool IsAuthenticated { get; }
        string RelayNamespace { get; set; }
        List<AzureRelayResource> RelayResources { get; set; }
        string ServiceBusNamespace { get; set; }
        List<AzureServiceBusResource> ServiceBusResources { get; set; }
        Task AuthenticateAsync();
        void Initialize(IAuthClient authClient);
    }
}
