// Stand-in for the Unity-container application base of the MVVM/region library (assembly Prism.Unity.Wpf):
// PrismApplication, whose container is a Unity container that also makes the views registered for
// navigation and the auto-wired view models.
using System;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using Unity;
using Unity.Lifetime;

[assembly: System.Windows.Markup.XmlnsDefinition("http://prismlibrary.com/", "Prism.Unity")]

namespace Prism.Unity
{
    public class UnityContainerExtension : IContainerRegistry, IContainerProvider
    {
        public IUnityContainer Instance { get; }

        public UnityContainerExtension(IUnityContainer container) { Instance = container; }

        public IContainerRegistry Register(Type from, Type to) { Instance.RegisterType(from, to); return this; }
        public IContainerRegistry Register(Type from, Type to, string name) { Instance.RegisterType(from, to, name); return this; }
        public IContainerRegistry RegisterSingleton(Type from, Type to) { Instance.RegisterType(from, to, new ContainerControlledLifetimeManager()); return this; }
        public object Resolve(Type type) => Instance.Resolve(type);
    }

    public abstract class PrismApplication : PrismApplicationBase
    {
        protected override IContainerRegistry CreateContainer()
        {
            var unity = new UnityContainer();
            var ext = new UnityContainerExtension(unity);
            unity.RegisterInstance<IUnityContainer>(unity);
            unity.RegisterInstance<IContainerProvider>(ext);
            // IRegionManager resolves to the shared static RegionManager.Default that XAML-named
            // regions join; Prism instead registers RegionManager as a container singleton.
            unity.RegisterInstance<IRegionManager>(RegionManager.Default);
            unity.RegisterInstance<IEventAggregator>(new EventAggregator());
            RegionManager.ViewFactory = name => unity.Resolve<object>(name);
            ViewModelLocator.ViewModelFactory = t => unity.Resolve(t);
            return ext;
        }
    }
}
