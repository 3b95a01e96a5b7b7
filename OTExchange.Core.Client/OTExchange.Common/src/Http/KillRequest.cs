// Own code written from its caller (004 HttpRelayListener): announces a new relay listener.
using System;
using OTExchange.Common.ServiceModel.Http.Requests;

namespace OTExchange.ServiceModel.Http.Requests
{
    /// <summary>Posted over the relay when a listener opens; Initiator names the new listener.</summary>
    [RequestRoute("killswitch")]
    public class KillRequest : IPost<string>
    {
        public Guid Initiator { get; set; }
    }
}
