using Microsoft.ServiceBus.Messaging;

namespace OTExchange.Core.Client.Queue
{
    /// <summary>
    /// Handlers are chained. Returning true stops the chain.
    /// </summary>
    public interface IBrokeredMessageHandler
    {
        /// <summary>
        /// Handles the incoming message
        /// </summary>
        /// <param name="message"></param>
        /// <returns>True if the message was handled, false if it should be passed to the next handler</returns>
        bool Handle(BrokeredWrapper message);
    }
}
