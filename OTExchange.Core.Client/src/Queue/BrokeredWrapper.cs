/*
 * Wraps a received Service Bus message, exposing its label, a string body that can be read more
 * than once, and a call that completes the message.
 */
using Common.Logging;
using Microsoft.Practices.EnterpriseLibrary.WindowsAzure.TransientFaultHandling.ServiceBus;
using Microsoft.Practices.TransientFaultHandling;
using Microsoft.ServiceBus;
using Microsoft.ServiceBus.Messaging;
using OTExchange.Common.ServiceModel.Azure;
using OTExchange.Core.Client.Threading;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace OTExchange.Core.Client.Queue {
    public class BrokeredWrapper {
        private string body;

        public BrokeredMessage Message { get; private set; }

        public string Label
        {
            get { return Message.Label; }
        }

        public string Body
        {
            // A BrokeredMessage body can be read only once, so the first read is stored in the
            // field and later reads return the stored value.
            get { if (!Message.IsBodyConsumed) { body = Message.GetBody<string>(); } return body; }
        }

        public BrokeredWrapper(BrokeredMessage message)
        {
            Message = message;
        }

        public void Complete() => Message.Complete();
    }
}
