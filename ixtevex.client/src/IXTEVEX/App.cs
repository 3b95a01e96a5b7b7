using System;
using Ninject;
using Ninject.Activation;
using OTExchange.Common.ServiceModel.Authentication;
using OTExchange.Core.Client.Authentication;
using OTExchange.Core.Client.Azure;
using OTExchange.Core.Client.Kernel;
using OTExchange.Core.Client.Queue;
using OTExchange.Core.Client.Relay;
using OTExchange.Core.Client.Transport;

namespace IXTEVEX
{
    /// <summary>
    /// Joins the service to the relay client (004): RegisterIXTEVEX takes the client's container,
    /// binds the licence request, and readies the channels the config asks for on one shared set of
    /// resources; StartIXTEVEX opens them (each authenticates on its own thread and retries);
    /// StopIXTEVEX closes them.
    /// </summary>
    public static class App
    {
        private static IHttpRelayListener relayListener;
        private static IServiceBusQueue serviceBusQueue;
        private static ITransportListener transportListener;

        public static IKernel RegisterIXTEVEX(ServiceConfig config, Func<IContext, IAuthRequest> authRequestFactory)
        {
            IKernel kernel = Locator.Locate<IKernel>();
            kernel.Rebind<IAuthRequest>().ToMethod(authRequestFactory);

            IAuthClient authClient = kernel.Get<IAuthClient>();
            authClient.Initialize(kernel.Get<IAuthRequest>());
            IAzureResources resources = kernel.Get<IAzureResources>();
            resources.Initialize(authClient);

            relayListener = null;
            serviceBusQueue = null;
            transportListener = null;
            if (config.UsesRelay)
            {
                relayListener = kernel.Get<IHttpRelayListener>();
                relayListener.Initialize(resources);
            }
            if (config.UsesServiceBusQueue)
            {
                serviceBusQueue = kernel.Get<IServiceBusQueue>();
                serviceBusQueue.Initialize(resources);
            }
            if (config.UsesTransportListener)
            {
                transportListener = kernel.Get<ITransportListener>();
                transportListener.Initialize(resources);
            }
            return kernel;
        }

        public static void StartIXTEVEX()
        {
            relayListener?.Listen();
            serviceBusQueue?.Start();
            transportListener?.Listen();
        }

        public static void StopIXTEVEX()
        {
            relayListener?.Stop();
            serviceBusQueue?.Stop();
            transportListener?.Stop();
        }
    }
}
