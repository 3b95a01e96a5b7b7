using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.ServiceBus.Messaging;
using OTExchange.Core.Client.Azure;

namespace OTExchange.Core.Client.Queue
{
    /// <summary>
    /// Initialize before Register, SendAsync or Start.
    /// </summary>
    public interface IServiceBusQueue
    {
        /// <summary>
        /// Setup the service bus queue via application context
        /// </summary>
        void Initialize(IAzureResources azureResources);

        /// <summary>
        /// Register a message handler if you will be receiving messages
        /// </summary>
        /// <param name="handler"></param>
        /// <returns>For in-line chaining of Register methods</returns>
        IServiceBusQueue Register(IBrokeredMessageHandler handler);

        /// <summary>
        /// Send a message into the queue
        /// </summary>
        /// <param name="message"></param>
        Task SendAsync(BrokeredMessage message);

        /// <summary>
        /// Start receiving messages from the queue
        /// </summary>
        void Start();

        /// <summary>
        /// Stop receiving messages from the queue
        /// </summary>
        void Stop();
    }
}
