/*
 * Fetches the Azure resource descriptions and their access tokens that an authentication POST
 * returns, and keeps them until a token expires. A caller first hands in the request with
 * Initialize. AuthenticateAsync then checks IsAuthenticated and, only when the cached set is
 * missing or stale, sends that request through the injected IHttpService via the overridable
 * GetResourceResponse and stores the reply. Any failure on that path surfaces as an
 * AuthenticationFailedException that carries the original exception, and Dispose disposes the HTTP
 * service the client was given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Logging;
using Nancy;
using Nancy.Hosting.Wcf;
using OTExchange.Common.ServiceModel.Authentication;
using OTExchange.Common.ServiceModel.Azure;
using OTExchange.Common.ServiceModel.Http.Requests;
using OTExchange.Common.ServiceModel.Transport.ToClient;
using OTExchange.Core.Client.Authentication.Exceptions;
using OTExchange.Core.Client.Http;

namespace OTExchange.Core.Client.Authentication
{
    public class AuthClient : IAuthClient
    {
        private const string SERVICEBUS_FMT = "sb://{0}.servicebus.windows.net/{1}";
        protected readonly IHttpService http;
        private readonly ILog logger;
        private IAuthRequest authRequest;
        private AzureResourceResponse resources;

        /// <summary>
        /// True only when a response is cached and no token in any of its three lists has an expiry
        /// earlier than now; with no response each null-coalesced check becomes false. A token
        /// expiring exactly now still counts as valid, and a response whose lists are all empty
        /// counts as authenticated.
        /// </summary>
        public bool IsAuthenticated => !(resources?.RelayResources.Any(x => x.Token.ExpiresAtUtc < DateTime.UtcNow) ?? true) &&
                               !(resources?.ServiceBusResources.Any(x => x.Token.ExpiresAtUtc < DateTime.UtcNow) ?? true) &&
                               !(resources?.HybridConnectionResources.Any(x => x.Token.ExpiresAtUtc < DateTime.UtcNow) ?? true);

        public AuthClient(IHttpService http, ILoggerFactoryAdapter loggerFactoryAdapter)
        {
            this.http = http;
            logger = loggerFactoryAdapter.GetLogger(GetType());
        }

        /// <summary>
        /// Protected and virtual so a subclass can supply the response another way; the cast throws
        /// if the request does not implement IPost&lt;AzureResourceResponse&gt;, and
        /// AuthenticateAsync then wraps that failure.
        /// </summary>
        protected virtual async Task<AzureResourceResponse> GetResourceResponse(IAuthRequest AuthRequest)
        {
            return await http.PostAsync((IPost<AzureResourceResponse>) AuthRequest);
        }

        public async Task<AzureResourceResponse> AuthenticateAsync()
        {
            try
            {
                if (!IsAuthenticated)
                {
                    if (logger.IsTraceEnabled) logger.Trace("Sending Azure Resource Request...");

                    // Replaces the cached response wholesale, and the trace loops below read from
                    // this new value.
                    resources = await GetResourceResponse(authRequest);

                    if (logger.IsTraceEnabled)
                    {
                        logger.Trace("Azure Resources received.");

                        foreach (var item in resources.RelayResources)
                        {
                            logger.Trace($"Relay Resource: {string.Format(SERVICEBUS_FMT, resources.RelayNamespace, item.ResourceName)}");
                            logger.Trace($"Relay Token expires: {item.Token.ExpiresAtUtc}");
                        }

                        foreach (var serviceBusResource in resources.ServiceBusResources)
                        {
                            logger.Trace($"Queue Resource: {string.Format(SERVICEBUS_FMT, resources.ServiceBusNamespace, serviceBusResource.ResourceName)}");
                            logger.Trace($"Queue Token expires: {serviceBusResource.Token.ExpiresAtUtc}");
                        }

                        foreach (var httpConnectionResource in resources.HybridConnectionResources)
                        {
                            logger.Trace($"Hybrid Connection Resource: {string.Format(SERVICEBUS_FMT, resources.RelayNamespace, httpConnectionResource.ResourceName)}");
                            logger.Trace($"Hybrid Connection Token expires: {httpConnectionResource.Token.ExpiresAtUtc}");
                        }
                    }
                }
                return resources;
            }
            catch (Exception ex)
            {
                throw new AuthenticationFailedException($"IXTEVEX Authentication Failed: {ex.Message}", ex);
            }
        }

        public void Initialize(IAuthRequest request)
        {
            authRequest = request;
        }

        public void Dispose()
        {
            http.Dispose();
        }
    }
}
