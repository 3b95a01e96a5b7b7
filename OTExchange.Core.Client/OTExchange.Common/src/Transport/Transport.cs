// Own code written from its callers (004 TransportListener, ITransportClient). Serializable: sent with BinaryFormatter.
using System;

namespace OTExchange.Common.ServiceModel.Transport
{
    /// <summary>Whom a transport message is for; a connection's kind is named in its Ack.</summary>
    [Flags]
    public enum TransportClientType
    {
        None = 0,
        Service = 1,
        Client = 2
    }

    [Serializable]
    public class TransportMessage
    {
        public string MessageLabel { get; set; }
        public TransportClientType To { get; set; }
    }

    [Serializable]
    public class TransportMessage<T> : TransportMessage
    {
        public T Message { get; set; }
    }

    /// <summary>Events of a transport client's connection (ITransportClient in 004).</summary>
    public class TransportClientConnectedEventArgs : EventArgs { }
    public class TransportClientConnectFailedEventArgs : EventArgs { }
    public class TransportClientConnectingEventArgs : EventArgs { }
    public class TransportClientDisconnectedEventArgs : EventArgs { }
}

namespace OTExchange.Common.ServiceModel.Transport.ToService
{
    /// <summary>The first message a connection sends ("Transport.Ack"): what kind of client it is.</summary>
    [Serializable]
    public class TransportAck
    {
        public OTExchange.Common.ServiceModel.Transport.TransportClientType ClientType { get; set; }
    }
}

namespace OTExchange.Common.ServiceModel.Transport.ToClient
{
    using OTExchange.Common.ServiceModel.Transport.ToService;

    [Serializable]
    public class TransportClientConnected
    {
        public TransportAck ClientAck { get; set; }
    }

    [Serializable]
    public class TransportClientDisconnected
    {
        public TransportAck ClientAck { get; set; }
    }

    [Serializable]
    public class TransportConnectedClients
    {
        public TransportAck[] Clients { get; set; }
    }
}
