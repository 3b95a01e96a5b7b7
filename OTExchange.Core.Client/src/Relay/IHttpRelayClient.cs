/*
 * An IHttpService that is also given the shared Azure resource store through Initialize.
 */
using System.Net.Http;
using System.Security;
using OTExchange.Common.ServiceModel.Http.Requests;
using OTExchange.Core.Client.Azure;
using OTExchange.Core.Client.Http;

namespace OTExchange.Core.Client.Relay
{
    public interface IHttpRelayClient : IHttpService
    {
        void Initialize(IAzureResources azureResources);
    }
}
