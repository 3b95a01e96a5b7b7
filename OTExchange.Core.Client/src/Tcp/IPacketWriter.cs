/*
 * Turns an arbitrary object graph into a packet.
 */
namespace OTExchange.Core.Client.Tcp
{
    public interface IPacketWriter
    {
        IPacket Write(object graph);
    }
}
