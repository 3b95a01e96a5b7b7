// Stand-in for the Azure Service Bus client library (relay binding and behaviours, service URIs,
// SAS token providers, the queue client and brokered messages). On this machine a namespace is a
// local "host:port": the relay is a plain local HTTP listener and a queue lives in this process.
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.ServiceBus
{
    public static class ServiceBusEnvironment
    {
        /// <summary>
        /// A namespace given as a local "host:port" (what the auth stand-in hands out) maps to
        /// http://host:port/path for "https" (the relay has no TLS here) and scheme://host:port/path
        /// otherwise; a bare name maps to its cloud host.
        /// </summary>
        public static Uri CreateServiceUri(string scheme, string serviceNamespace, string servicePath)
        {
            string path = (servicePath ?? string.Empty).TrimStart('/');
            if (serviceNamespace != null && serviceNamespace.Contains(":"))
                return new Uri((scheme == "https" ? "http" : scheme) + "://" + serviceNamespace + "/" + path);
            return new Uri(scheme + "://" + serviceNamespace + ".servicebus.windows.net/" + path);
        }
    }

    /// <summary>Holds a shared access signature token.</summary>
    public class TokenProvider
    {
        public string Token { get; }

        private TokenProvider(string token) { Token = token; }

        public static TokenProvider CreateSharedAccessSignatureTokenProvider(string sharedAccessSignature)
        {
            if (string.IsNullOrWhiteSpace(sharedAccessSignature))
                throw new ArgumentException("A shared access signature is required.", nameof(sharedAccessSignature));
            return new TokenProvider(sharedAccessSignature);
        }
    }

    /// <summary>
    /// The relay's web binding: a plain web binding whose bodies always reach the service as raw
    /// streams, whatever their content type.
    /// </summary>
    public class WebHttpRelayBinding : WebHttpBinding
    {
        public WebHttpRelayBinding()
        {
            ContentTypeMapper = new RawContentTypeMapper();
        }

        private class RawContentTypeMapper : WebContentTypeMapper
        {
            public override WebContentFormat GetMessageFormatForContentType(string contentType) => WebContentFormat.Raw;
        }
    }

    /// <summary>Carries the listener's token to the relay; the local relay needs nothing more from it.</summary>
    public class TransportClientEndpointBehavior : IEndpointBehavior
    {
        public TokenProvider TokenProvider { get; set; }

        public TransportClientEndpointBehavior(TokenProvider tokenProvider)
        {
            TokenProvider = tokenProvider;
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) { }
        public void Validate(ServiceEndpoint endpoint) { }
    }

    /// <summary>Reports the endpoint Online once its listener opens and Offline when it faults.</summary>
    public class ConnectionStatusBehavior : IEndpointBehavior
    {
        public event EventHandler Online;
        public event EventHandler Offline;

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            var dispatcher = endpointDispatcher.ChannelDispatcher;
            if (dispatcher == null) return;
            dispatcher.Opened += (s, e) => Online?.Invoke(this, EventArgs.Empty);
            dispatcher.Faulted += (s, e) => Offline?.Invoke(this, EventArgs.Empty);
        }

        public void Validate(ServiceEndpoint endpoint) { }
    }
}

namespace Microsoft.ServiceBus.Messaging
{
    public class MessagingException : Exception
    {
        public MessagingException(string message) : base(message) { }
        public bool IsTransient { get; protected set; }
    }

    /// <summary>A queue message; the body can be read once.</summary>
    public class BrokeredMessage
    {
        private readonly object body;
        private int completed;

        public BrokeredMessage(object serializableObject)
        {
            body = serializableObject;
        }

        public string Label { get; set; }
        public bool IsBodyConsumed { get; private set; }
        internal bool IsCompleted => completed == 1;

        public T GetBody<T>()
        {
            if (IsBodyConsumed) throw new InvalidOperationException("The message body has already been consumed.");
            IsBodyConsumed = true;
            return (T)body;
        }

        public void Complete()
        {
            if (Interlocked.Exchange(ref completed, 1) == 1)
                throw new InvalidOperationException("The message has already been completed.");
        }
    }

    public class MessagingFactory
    {
        /// <summary>Queues of this process, by namespace address and queue name.</summary>
        private static readonly ConcurrentDictionary<string, BlockingCollection<BrokeredMessage>> queues =
            new ConcurrentDictionary<string, BlockingCollection<BrokeredMessage>>(StringComparer.OrdinalIgnoreCase);

        private readonly Uri address;

        private MessagingFactory(Uri address) { this.address = address; }

        public static MessagingFactory Create(Uri address, TokenProvider tokenProvider)
        {
            if (tokenProvider == null) throw new UnauthorizedAccessException("A token provider is required.");
            return new MessagingFactory(address);
        }

        public QueueClient CreateQueueClient(string path)
        {
            var queue = queues.GetOrAdd(address.GetLeftPart(UriPartial.Authority) + "/" + path, k => new BlockingCollection<BrokeredMessage>());
            return new QueueClient(queue);
        }
    }

    public class QueueClient
    {
        private readonly BlockingCollection<BrokeredMessage> queue;

        internal QueueClient(BlockingCollection<BrokeredMessage> queue) { this.queue = queue; }

        public bool IsClosed { get; private set; }

        public Task SendAsync(BrokeredMessage message)
        {
            if (IsClosed) throw new ObjectDisposedException(nameof(QueueClient));
            queue.Add(message);
            return Task.FromResult(0);
        }

        /// <summary>Waits up to serverWaitTime for a message; null when none came.</summary>
        public BrokeredMessage Receive(TimeSpan serverWaitTime)
        {
            if (IsClosed) throw new ObjectDisposedException(nameof(QueueClient));
            return queue.TryTake(out var message, serverWaitTime) ? message : null;
        }

        public void Close() { IsClosed = true; }
    }
}
