using System;

namespace OTExchange.Client.Relay.KillSwitch
{
    /// <summary>
    /// One per process (bound in singleton scope): Me names this instance, Fire tells every
    /// subscriber which listener asked the others to stop.
    /// </summary>
    public class HttpKillSwitch : IHttpKillSwitch
    {
        public event KillEventHandler KillEvent;

        public Guid Me { get; } = Guid.NewGuid();

        public void Fire(Guid initiator)
        {
            KillEvent?.Invoke(initiator);
        }
    }
}
