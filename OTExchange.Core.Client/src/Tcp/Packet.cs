/*
 * Wraps a framed byte array whose first four bytes hold a signature and whose next four hold the
 * payload length.
 */
using System;

namespace OTExchange.Core.Client.Tcp
{
    public class Packet : IPacket
    {
        public byte[] Bytes { get; set; }
        public int Length => BitConverter.ToInt32(Bytes, 4);
        public int Signature => BitConverter.ToInt32(Bytes, 0);
        public static readonly int PacketSignature = 1715004;
    }
}
