/*
 * Anything that can accept a transport message onto its queue.
 */
using OTExchange.Common.ServiceModel.Transport;

namespace OTExchange.Core.Client.Transport
{
    public interface ITransportQueue
    {
        void EnqueueMessage(TransportMessage message);
    }
}
