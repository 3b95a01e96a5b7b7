/*
 * Describes a client-side transport connection that reports its state as Disconnected, Connecting
 * or Connected. It exposes events for connecting, connected, failed connection, disconnection and
 * received messages. Initialize sets it up from the Azure resource store plus a client type,
 * application name and version, and Register takes message handlers. As an ITransportQueue it also
 * accepts messages to enqueue, and it is disposable.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using OTExchange.Common.ServiceModel.Transport;
using OTExchange.Core.Client.Authentication;
using OTExchange.Core.Client.Azure;
using OTExchange.Core.Client.Threading;

namespace OTExchange.Core.Client.Transport
{
    public enum TransportClientState
    {
        Disconnected,
        Connecting,
        Connected
    }

    public interface ITransportClient : ITransportQueue, IDisposable
    {
        event EventHandler<TransportClientConnectedEventArgs> OnConnect;
        event EventHandler<TransportClientConnectFailedEventArgs> OnConnectFailed;
        event EventHandler<TransportClientConnectingEventArgs> OnConnecting;
        event EventHandler<TransportClientDisconnectedEventArgs> OnDisconnected;
        event EventHandler<TransportMessageReceivedEventArgs> OnMessageReceived;
        bool Connected { get; }
        TransportClientState State { get; }
        void Initialize(IAzureResources azureResources, TransportClientType clientType, string applicationName, string applicationVersion);
        void Register(ITransportMessageHandler handler);
        void Register(IEnumerable<ITransportMessageHandler> handlers);
    }
}
