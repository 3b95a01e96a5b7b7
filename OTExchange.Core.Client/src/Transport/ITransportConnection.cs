/*
 * One connection over a relay hybrid connection stream, which Initialize attaches. Enqueue takes
 * object graphs and Dequeue yields packets, with Read and Write as separate steps. The connection
 * also tracks its acknowledgement, unread packets and the time of the last message.
 */
using System;
using System.Net.Sockets;
using Microsoft.Azure.Relay;
using OTExchange.Common.ServiceModel.Transport.ToService;
using OTExchange.Core.Client.Tcp;
using OTExchange.Core.Client.Threading;

namespace OTExchange.Core.Client.Transport
{
    public interface ITransportConnection : IDisposable
    {
        bool Acknowledged { get; }
        TransportAck Acknowledgement { get; set; }
        bool Connected { get; }
        bool HasUnreadPackets { get; }
        DateTime LastMessage { get; set; }
        void Close();

        IPacket Dequeue();

        void Enqueue(object graph);

        void Initialize(HybridConnectionStream stream);

        void Read();

        void Write();
    }
}
