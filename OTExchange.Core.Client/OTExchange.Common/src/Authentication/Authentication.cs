// Own code written from its callers (004 AuthClient, AuthenticationCache; 006 ClientLicence; 031 IXTEVEXClientService).
using System.Collections.Generic;
using System.Linq;
using OTExchange.Common.ServiceModel.Azure;
using OTExchange.Common.ServiceModel.Http.Requests;

namespace OTExchange.Common.ServiceModel.Authentication
{
    /// <summary>A request that authenticates a licence with the auth service.</summary>
    public interface IAuthRequest : IRestRequest
    {
        License license { get; set; }
    }

    /// <summary>
    /// The licence's named values (e.g. "hostname"). Equal content gives an equal hash, so equal
    /// licences share one cached client.
    /// </summary>
    public class License : Dictionary<string, string>
    {
        public override int GetHashCode()
        {
            int hash = 17;
            foreach (var pair in this.OrderBy(p => p.Key))
                hash = hash * 31 + pair.Key.GetHashCode() * 7 + (pair.Value?.GetHashCode() ?? 0);
            return hash;
        }

        public override bool Equals(object obj)
        {
            var other = obj as License;
            return other != null && other.Count == Count && this.All(p => other.TryGetValue(p.Key, out var v) && v == p.Value);
        }
    }

    /// <summary>The auth service's answer: the relay and Service Bus resources this licence may use.</summary>
    public class AzureResourceResponse
    {
        public string RelayNamespace { get; set; }
        public string ServiceBusNamespace { get; set; }
        public List<AzureRelayResource> RelayResources { get; set; }
        public List<AzureRelayResource> HybridConnectionResources { get; set; }
        public List<AzureServiceBusResource> ServiceBusResources { get; set; }
    }
}
