// Own code written from its callers (004 AuthClient, AzureResources, HttpRelayListener, ServiceBusQueue, TransportListener).
using System;

namespace OTExchange.Common.ServiceModel.Azure
{
    /// <summary>A shared access signature and the time it stops being valid.</summary>
    public class AzureResourceToken
    {
        /// <summary>The SAS token, with or without the "SharedAccessSignature " prefix.</summary>
        public string TokenString { get; set; }
        public DateTime ExpiresAtUtc { get; set; }
    }

    /// <summary>A relay (HTTP relay or hybrid connection) this client may listen on.</summary>
    public class AzureRelayResource
    {
        public string ResourceName { get; set; }
        public AzureResourceToken Token { get; set; }
        /// <summary>How many other listeners share the resource.</summary>
        public int ListenerCount { get; set; }
    }

    public enum ResourceType
    {
        Queue
    }

    public class AzureServiceBusResource
    {
        public string ResourceName { get; set; }
        public AzureResourceToken Token { get; set; }
        public ResourceType Type { get; set; }
    }
}
