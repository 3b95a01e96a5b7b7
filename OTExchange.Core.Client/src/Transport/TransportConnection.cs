/*
 * Wraps one hybrid-connection stream for a caller that polls it. Initialize hands over the stream;
 * repeated Read calls then turn arriving bytes into packets on an incoming queue, which
 * HasUnreadPackets and Dequeue drain. Enqueue serializes objects onto an outgoing queue, which
 * Write sends. The sync lock guards the connected flag and both queues, and Close acts only once,
 * which stops both Read and Write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Azure.Relay;
using OTExchange.Common.ServiceModel.Transport.ToService;
using OTExchange.Core.Client.Tcp;

namespace OTExchange.Core.Client.Transport
{
    /// <summary>
    /// One client's hybrid-connection stream. Read never blocks: it collects what has arrived and
    /// splits it into packets; Write sends the packets queued by Enqueue. A broken stream or a packet
    /// with a bad signature ends the connection.
    /// </summary>
    public class TransportConnection : ITransportConnection
    {
        private readonly IPacketReader packetReader;
        private readonly IPacketWriter packetWriter;
        private readonly object sync = new object();
        private readonly Queue<IPacket> incoming = new Queue<IPacket>();
        private readonly Queue<IPacket> outgoing = new Queue<IPacket>();
        /// <summary>
        /// Reused by every read, so its bytes are copied into received before the next ReadAsync
        /// starts.
        /// </summary>
        private readonly byte[] readBuffer = new byte[8192];
        /// <summary>
        /// Bytes already read that do not yet form a whole packet; they stay here across Read
        /// calls.
        /// </summary>
        private byte[] received = new byte[0];
        /// <summary>
        /// Started by one Read call and checked by later ones, so Read returns at once while no
        /// data has arrived.
        /// </summary>
        private Task<int> pendingRead;
        private HybridConnectionStream stream;
        private bool connected;

        public TransportConnection(IPacketReader packetReader, IPacketWriter packetWriter)
        {
            this.packetReader = packetReader;
            this.packetWriter = packetWriter;
        }

        public bool Acknowledged => Acknowledgement != null;
        public TransportAck Acknowledgement { get; set; }
        public DateTime LastMessage { get; set; }

        public bool Connected
        {
            get { lock (sync) return connected; }
        }

        public bool HasUnreadPackets
        {
            get { lock (sync) return incoming.Count > 0; }
        }

        public void Initialize(HybridConnectionStream stream)
        {
            lock (sync)
            {
                this.stream = stream;
                connected = true;
                LastMessage = DateTime.Now;
            }
        }

        public void Read()
        {
            if (!Connected) return;
            if (pendingRead == null) pendingRead = stream.ReadAsync(readBuffer, 0, readBuffer.Length);
            if (!pendingRead.IsCompleted) return;

            // A faulted or cancelled read counts as zero bytes, which closes the connection just
            // as the end of the stream does.
            int count = pendingRead.Status == TaskStatus.RanToCompletion ? pendingRead.Result : 0;
            pendingRead = null;
            if (count <= 0)
            {
                Close();
                return;
            }

            received = received.Concat(readBuffer.Take(count)).ToArray();
            LastMessage = DateTime.Now;
            try
            {
                int size;
                // A positive Peek is taken as the length of a whole packet at the front. Example:
                // 3 bytes kept plus 100 read give 103; a Peek of 60 queues one packet and leaves
                // 43, and a Peek of 0 waits for the next Read.
                while ((size = packetReader.Peek(received)) > 0)
                {
                    IPacket packet = packetReader.Read(received.Take(size).ToArray());
                    received = received.Skip(size).ToArray();
                    lock (sync) incoming.Enqueue(packet);
                }
            }
            catch (InvalidPacketException)
            {
                Close();
            }
        }

        public void Write()
        {
            while (Connected)
            {
                IPacket packet;
                lock (sync)
                {
                    if (outgoing.Count == 0) return;
                    packet = outgoing.Dequeue();
                }
                try
                {
                    stream.Write(packet.Bytes, 0, packet.Bytes.Length);
                    stream.Flush();
                }
                catch (IOException)
                {
                    Close();
                }
                catch (ObjectDisposedException)
                {
                    Close();
                }
            }
        }

        public IPacket Dequeue()
        {
            // Queue.Dequeue throws on an empty queue, so check HasUnreadPackets first.
            lock (sync) return incoming.Dequeue();
        }

        public void Enqueue(object graph)
        {
            IPacket packet = packetWriter.Write(graph);
            lock (sync) outgoing.Enqueue(packet);
        }

        public void Close()
        {
            lock (sync)
            {
                // Only the first caller gets past here, so the stream is disposed once; the
                // dispose runs outside the lock.
                if (!connected) return;
                connected = false;
            }
            stream?.Dispose();
        }

        public void Dispose()
        {
            Close();
        }
    }
}
