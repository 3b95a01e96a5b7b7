/*
 * Prism module that registers ViewBView for navigation and, once initialized, puts a
 * container-resolved ViewBView into the shell's content region. Prism calls RegisterTypes before
 * OnInitialized.
 */
using ModuleB.Views;
using NavigationApp.Infrastructure;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Unity;
using System.Windows;

namespace ModuleB
{
    public class ModuleBModule : IModule
    {
        IUnityContainer Container { get; set; }
        IRegionManager RegionManager { get; set; }

        public ModuleBModule(IUnityContainer container, IRegionManager regionManager)
        {
            Container = container;
            RegionManager = regionManager;
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            ResolveModuleBTab();
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<ViewBView>();
        }

        private void ResolveModuleBTab()
        {
            var view = Container.Resolve<ViewBView>();
            // The region lookup throws if ContentRegion has not been registered with the region
            // manager by the time this module initializes.
            RegionManager.Regions[RegionNames.ContentRegion].Add(view);
        }
    }
}
