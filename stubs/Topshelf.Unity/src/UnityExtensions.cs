// Stand-in for the Topshelf Unity integration: only the members the project's services call.
// UseUnityContainer keeps the container for the host; ConstructUsingUnityContainer resolves the service from it.
using System;
using Topshelf.ServiceConfigurators;
using Unity;

namespace Topshelf.Unity
{
    public static class HostConfiguratorExtensions
    {
        internal static IUnityContainer Container;

        public static HostConfigurator UseUnityContainer(this HostConfigurator configurator, IUnityContainer container)
        {
            Container = container ?? throw new ArgumentNullException(nameof(container));
            return configurator;
        }
    }

    public static class ServiceConfiguratorExtensions
    {
        public static ServiceConfigurator<T> ConstructUsingUnityContainer<T>(this ServiceConfigurator<T> configurator)
            where T : class
        {
            configurator.ConstructUsing(() =>
            {
                var container = HostConfiguratorExtensions.Container
                    ?? throw new InvalidOperationException("UseUnityContainer must be called before the service is constructed.");
                return container.Resolve<T>();
            });
            return configurator;
        }
    }
}
