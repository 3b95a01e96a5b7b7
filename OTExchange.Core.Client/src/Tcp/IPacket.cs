/*
 * A packet held as raw bytes, with a length and an integer signature.
 */
namespace OTExchange.Core.Client.Tcp
{
    public interface IPacket
    {
        byte[] Bytes { get; set; }
        int Length { get; }
        int Signature { get; }
    }
}
