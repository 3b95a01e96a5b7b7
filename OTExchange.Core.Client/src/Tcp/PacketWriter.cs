/*
 * Serializes an object graph with BinaryFormatter and frames it as signature, payload length, then
 * payload. This matches the layout that PacketReader parses.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;

namespace OTExchange.Core.Client.Tcp
{
    public class PacketWriter : IPacketWriter
    {
        /// <summary>
        /// One static formatter is shared by every writer instance and every call.
        /// </summary>
        private static readonly BinaryFormatter formatter = new BinaryFormatter();
        
        private readonly Func<IPacket> packetFactory;

        public PacketWriter(Func<IPacket> packetFactory)
        {
            this.packetFactory = packetFactory;
        }

        public IPacket Write(object graph)
        {
            using(MemoryStream ms = new MemoryStream())
            {
                IPacket packet = packetFactory();
                
                formatter.Serialize(ms, graph);

                byte[] bytes = ms.ToArray();
                // BitConverter writes in machine byte order, so both ends must share endianness. A
                // 20-byte payload yields a 28-byte packet whose length field is 20.
                packet.Bytes = BitConverter.GetBytes(Packet.PacketSignature).Concat(BitConverter.GetBytes(bytes.Length)).Concat(bytes).ToArray();

                return packet;
            }
        }
    }
}
