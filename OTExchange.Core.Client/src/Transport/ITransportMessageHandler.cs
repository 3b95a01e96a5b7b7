/*
 * Handles one transport message, given a queue it can enqueue messages on, and returns a bool.
 */
using OTExchange.Common.ServiceModel.Transport;

namespace OTExchange.Core.Client.Transport
{
    public interface ITransportMessageHandler
    {
        bool Handle(TransportMessage message, ITransportQueue transportQueue);
    }
}
