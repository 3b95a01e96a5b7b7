/*
 * Sends REST requests through an Azure Service Bus relay over HTTPS. The relay URI is built from
 * the route attribute found on a request, and a shared access signature goes into the
 * Authorization header. Initialize must be called before any request, because both the header step
 * and the URI step read the stored Azure resources. Both steps authenticate on demand when the
 * resources are not yet authenticated.
 */
using System;
using System.Linq;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.ServiceBus;
using OTExchange.Common.ServiceModel.Http.Requests;
using OTExchange.Core.Client.Azure;
using OTExchange.Core.Client.Extensions;
using OTExchange.Core.Client.Http;

namespace OTExchange.Core.Client.Relay
{
    public class HttpRelayClient : HttpService, IHttpRelayClient
    {
        private IAzureResources azureResources;

        public HttpRelayClient()
        {
        }

        public void Initialize(IAzureResources azureResources)
        {
            this.azureResources = azureResources;
        }

        /// <summary>
        /// Returns the raw token string of the first relay resource, unlike GetHeaders, which reads
        /// the HTTP relay resource.
        /// </summary>
        protected string GetAuthenticationHeader()
        {
            // Retrieve Authentication Header...
            return azureResources.RelayResources.FirstOrDefault().Token.TokenString;
        }

        protected override void GetHeaders<TResponse>(HttpRequestHeaders headers)
        {
            base.GetHeaders<TResponse>(headers);

            // This blocks on authentication because the override is synchronous, and the token
            // read below needs an authenticated resource.
            if (!azureResources.IsAuthenticated) azureResources.AuthenticateAsync().GetAwaiter().GetResult();

            // Login as a client...
            string auth = azureResources.RelayResources.HttpRelay().Token.TokenString;
            // The scheme prefix is removed when the token string already carries it, so the header
            // below does not repeat the scheme word.
            if (auth.StartsWith("SharedAccessSignature ")) auth = auth.Substring("SharedAccessSignature ".Length);
            headers.Authorization = new AuthenticationHeaderValue("SharedAccessSignature", auth);
        }

        protected override async Task<Uri> GetUri(IRestRequest request)
        {
            RequestRouteAttribute route = request.GetType().GetCustomAttribute<RequestRouteAttribute>();
            if (route == null)
            {
                // When the concrete request type has no route, the first implemented interface
                // that carries the attribute supplies it.
                Type interfaceType = request.GetType().GetInterfaces().Where(x => x.GetCustomAttribute<RequestRouteAttribute>() != null).FirstOrDefault();
                if (interfaceType == null) throw new InvalidOperationException("Could not locate resource uri.");
                route = interfaceType.GetCustomAttribute<RequestRouteAttribute>();
            }

            if (!azureResources.IsAuthenticated)
                await azureResources.AuthenticateAsync();

            // The path joins the first relay resource's name with the route after request
            // properties are injected into it. With no resources, the name passed to Combine is
            // null.
            return ServiceBusEnvironment.CreateServiceUri("https", azureResources.RelayNamespace, RequestRouteAttribute.Combine(azureResources.RelayResources.FirstOrDefault()?.ResourceName, HttpService.InjectProperties(request, route)));
        }
    }
}
