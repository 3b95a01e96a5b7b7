using System;

namespace OTExchange.Client.Relay.KillSwitch
{
    /// <summary>
    /// initiator identifies the instance that fired the kill.
    /// </summary>
    public delegate void KillEventHandler(Guid initiator);

    /// <summary>
    /// Implements the Publish-Subscriber pattern to propgate kill messages throughout a single instance of OTExchange
    /// </summary>
    public interface IHttpKillSwitch
    {
        event KillEventHandler KillEvent;
        /// <summary>
        /// Identifier of this instance, to compare with an initiator.
        /// </summary>
        Guid Me { get; }

        void Fire(Guid initiator);
    }
}
