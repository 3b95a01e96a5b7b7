/*
 * Recognises complete frames in a byte buffer. Peek returns the full frame size once the 8-byte
 * header and the whole payload are present. Read wraps such a buffer in a factory-made packet and
 * rejects it when the signature does not match.
 */
using System;

namespace OTExchange.Core.Client.Tcp
{
    public class PacketReader : IPacketReader
    {
        private readonly Func<IPacket> packetFactory;

        public PacketReader(Func<IPacket> packetFactory)
        {
            this.packetFactory = packetFactory;
        }

        public int Peek(byte[] bytes)
        {
            if (bytes.Length < 8)
                return 0;

            int dataLength = BitConverter.ToInt32(bytes, 4);
            // For example, a length field of 100 needs at least 108 bytes. With only 50 bytes,
            // Peek returns 0, meaning the frame is not yet complete.
            if (bytes.Length >= dataLength + 8)
            {
                return dataLength + 8;
            }
            return 0;
        }

        public IPacket Read(byte[] bytes)
        {
            if (Peek(bytes) == 0)
                return null;

            IPacket packet = packetFactory();
            // The whole buffer is stored, including any bytes past the end of the frame.
            packet.Bytes = bytes;

            if (packet.Signature != Packet.PacketSignature)
                throw new InvalidPacketException("Invalid packet signature...");

            return packet;
        }
    }
}
