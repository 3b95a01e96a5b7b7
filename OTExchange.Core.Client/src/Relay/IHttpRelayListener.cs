using System.Net.Http;
using OTExchange.Core.Client.Azure;

namespace OTExchange.Core.Client.Relay
{
    /// <summary>
    /// Client-side relay receptor
    /// </summary>
    public interface IHttpRelayListener
    {
        /// <summary>
        /// Reflects whether Listen has started and Stop has not yet run.
        /// </summary>
        bool IsRunning { get; }
        void Initialize(IAzureResources azureResources);

        /// <summary>
        /// Start listening to the hybrid connection
        /// </summary>
        void Listen();

        /// <summary>
        /// Stop listening to the hybrid connection
        /// </summary>
        void Stop();
    }
}
