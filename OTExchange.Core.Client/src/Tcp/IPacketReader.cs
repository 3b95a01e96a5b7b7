/*
 * Turns a byte buffer into a packet, with Peek returning an integer from it.
 */
namespace OTExchange.Core.Client.Tcp
{
    public interface IPacketReader
    {
        int Peek(byte[] bytes);
        IPacket Read(byte[] bytes);
    }
}
