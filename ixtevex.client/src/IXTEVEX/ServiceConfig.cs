namespace IXTEVEX
{
    /// <summary>Which of the relay client's channels the service runs.</summary>
    public class ServiceConfig
    {
        public bool UsesRelay { get; set; }
        public bool UsesServiceBusQueue { get; set; }
        public bool UsesTransportListener { get; set; }
    }
}
