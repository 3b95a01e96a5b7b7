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

    /// <summary>
    /// Connects the listener to the relay with its token. On this machine the relay is a small
    /// front (RelayFront) on the relay address that passes each request on to the listener, which
    /// then listens on a private local port.
    /// </summary>
    public class TransportClientEndpointBehavior : IEndpointBehavior
    {
        private RelayFront front;

        public TokenProvider TokenProvider { get; set; }

        public TransportClientEndpointBehavior(TokenProvider tokenProvider)
        {
            TokenProvider = tokenProvider;
        }

        public void Validate(ServiceEndpoint endpoint)
        {
            Uri address = endpoint.Address.Uri;
            if (front != null || address.Scheme != "http" || !(address.IsLoopback || System.Net.IPAddress.TryParse(address.Host, out _))) return;
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            endpoint.ListenUri = new UriBuilder(address) { Host = "127.0.0.1", Port = port }.Uri;
            front = new RelayFront(address, endpoint.ListenUri);
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            var f = front;
            if (f == null || endpointDispatcher.ChannelDispatcher == null) return;
            endpointDispatcher.ChannelDispatcher.Opened += (s, e) => f.Start();
            endpointDispatcher.ChannelDispatcher.Closed += (s, e) => f.Stop();
            endpointDispatcher.ChannelDispatcher.Faulted += (s, e) => f.Stop();
        }
    }

    /// <summary>
    /// The relay on this machine: takes requests at the relay address and passes them to the
    /// listener's private address. Methods the local web host does not take (PATCH) travel as POST
    /// with an X-HTTP-Method-Override header naming the method.
    /// </summary>
    internal class RelayFront
    {
        private static readonly string[] hostMethods = { "GET", "POST", "PUT", "DELETE", "OPTIONS" };
        private static readonly System.Net.Http.HttpClient client = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromMinutes(6) };
        private readonly Uri publicAddress;
        private readonly Uri listenAddress;
        private System.Net.HttpListener listener;

        public RelayFront(Uri publicAddress, Uri listenAddress)
        {
            this.publicAddress = publicAddress;
            this.listenAddress = listenAddress;
        }

        public void Start()
        {
            listener = new System.Net.HttpListener();
            listener.Prefixes.Add(publicAddress.GetLeftPart(UriPartial.Path).TrimEnd('/') + "/");
            listener.Start();
            var l = listener;
            new Thread(() =>
            {
                while (l.IsListening)
                {
                    System.Net.HttpListenerContext context;
                    try { context = l.GetContext(); } catch (Exception) { return; }
                    Task.Run(() => Forward(context));
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            var l = listener;
            listener = null;
            try { l?.Stop(); l?.Close(); } catch (Exception) { }
        }

        private async Task Forward(System.Net.HttpListenerContext context)
        {
            try
            {
                var incoming = context.Request;
                string method = incoming.HttpMethod.ToUpperInvariant();
                bool hosted = Array.IndexOf(hostMethods, method) >= 0;
                var target = new UriBuilder(incoming.Url) { Host = listenAddress.Host, Port = listenAddress.Port }.Uri;
                var request = new System.Net.Http.HttpRequestMessage(new System.Net.Http.HttpMethod(hosted ? method : "POST"), target);
                var body = new System.IO.MemoryStream();
                await incoming.InputStream.CopyToAsync(body);
                if (body.Length > 0 || !hosted)
                {
                    request.Content = new System.Net.Http.ByteArrayContent(body.ToArray());
                    if (incoming.ContentType != null) request.Content.Headers.TryAddWithoutValidation("Content-Type", incoming.ContentType);
                }
                foreach (string name in incoming.Headers.AllKeys)
                {
                    if (name == "Host" || name == "Content-Length" || name == "Content-Type" || name == "Connection" || name == "Transfer-Encoding" || name == "Expect") continue;
                    request.Headers.TryAddWithoutValidation(name, incoming.Headers.GetValues(name));
                }
                if (!hosted) request.Headers.TryAddWithoutValidation("X-HTTP-Method-Override", method);

                using (var response = await client.SendAsync(request))
                {
                    byte[] reply = await response.Content.ReadAsByteArrayAsync();
                    context.Response.StatusCode = (int)response.StatusCode;
                    if (response.Content.Headers.ContentType != null) context.Response.ContentType = response.Content.Headers.ContentType.ToString();
                    context.Response.ContentLength64 = reply.Length;
                    await context.Response.OutputStream.WriteAsync(reply, 0, reply.Length);
                }
            }
            catch (Exception)
            {
                context.Response.StatusCode = 502;
            }
            finally
            {
                try { context.Response.Close(); } catch (Exception) { }
            }
        }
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
            return new QueueClient(queue) { MessagingFactory = this };
        }

        /// <summary>This process's queues hold no connection, so closing has nothing to release.</summary>
        public void Close() { }
    }

    public class QueueClient
    {
        private readonly BlockingCollection<BrokeredMessage> queue;

        internal QueueClient(BlockingCollection<BrokeredMessage> queue) { this.queue = queue; }

        public bool IsClosed { get; private set; }

        public MessagingFactory MessagingFactory { get; internal set; }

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
