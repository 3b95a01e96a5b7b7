/*
 * Registers module A's four views for region navigation, then puts a ViewAView resolved from the
 * Unity container straight into the content region once the module is initialized. Prism calls
 * RegisterTypes before OnInitialized, so the views are registered before the region is filled.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Unity;
using NavigationApp.Infrastructure;

namespace ModuleA
{
    public class ModuleAModule : IModule
    {
        private IUnityContainer Container { get; set; }
        private IRegionManager RegionManager { get; set; }

        public ModuleAModule(IUnityContainer container, IRegionManager regionManager) 
        {
            Container = container;
            RegionManager = regionManager;
        }

        public void  OnInitialized(IContainerProvider containerProvider)
        {
            ResolveModuleATab();
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<Views.ModuleAView>();
            containerRegistry.RegisterForNavigation<Views.ViewAView>();
            containerRegistry.RegisterForNavigation<Views.GeneralLedgerView>();
            containerRegistry.RegisterForNavigation<Views.RunInterviewView>();
        }

        void ResolveModuleATab()
        {
            // The content region must already exist in the region manager at this point. The view
            // is added to the region rather than navigated to, so no navigation callbacks run for
            // it.
            RegionManager.Regions[RegionNames.ContentRegion].Add(Container.Resolve<Views.ViewAView>());
        }

    }
}
