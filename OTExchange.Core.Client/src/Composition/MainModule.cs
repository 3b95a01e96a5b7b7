/*
 * Registers the dependency injection bindings. Every class in this assembly is first bound to its
 * default interface by convention. The authentication cache, the transport listener and the HTTP
 * kill switch are then rebound as singletons, so one instance of each is shared by the kernel.
 */
using System;
using Common.Logging;
using Ninject;
using Ninject.Extensions.Conventions;
using Ninject.Modules;
using OTExchange.Client.Relay.KillSwitch;
using OTExchange.Core.Client.Authentication;
using OTExchange.Core.Client.Authentication.Cache;
using OTExchange.Core.Client.Threading;
using OTExchange.Core.Client.Transport;

namespace OTExchange.Core.Client.Composition
{
    public class MainModule : NinjectModule
    {
        public override void Load()
        {
            // This must run before the Rebind calls below, because Rebind replaces the bindings
            // the convention scan just created.
            Kernel.Bind(x => x.FromThisAssembly().SelectAllClasses().BindDefaultInterface());
            // The cache is handed a Func factory resolved from the kernel rather than an auth
            // client instance.
            Rebind<IAuthenticationCache>().ToMethod<AuthenticationCache>(ctx => new AuthenticationCache(ctx.Kernel.Get<Func<IAuthClient>>())).InSingletonScope();
            Rebind<ITransportListener>().ToMethod<TransportListener>(ctx => new TransportListener(ctx.Kernel.Get<Func<ICancellationTokenSource>>(), ctx.Kernel.Get<Func<ITransportConnection>>(), ctx.Kernel.Get<ILoggerFactoryAdapter>())).InSingletonScope();
            Rebind<IHttpKillSwitch>().To<HttpKillSwitch>().InSingletonScope();
        }
    }
}
