/*
 * Listener set up from the Azure resource store that exposes a MessageReceived event and handler
 * registration. It can be started with Listen and stopped, and it also accepts messages to
 * enqueue.
 */
using System;
using System.Collections.Generic;
using OTExchange.Common.ServiceModel.Transport;
using OTExchange.Core.Client.Azure;
using OTExchange.Core.Client.Threading;

namespace OTExchange.Core.Client.Transport
{
    public interface ITransportListener : ITransportQueue
    {
        bool IsRunning { get; }
        event EventHandler<TransportMessageReceivedEventArgs> MessageReceived;
        void Initialize(IAzureResources azureResources);
        void Listen();
        void Register(ITransportMessageHandler handler);
        void Register(IEnumerable<ITransportMessageHandler> handlers);
        void Stop();
    }
}
