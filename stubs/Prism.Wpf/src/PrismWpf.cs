// Stand-in for the WPF part of the MVVM/region library (assembly Prism.Wpf), written from the calls made by
// NavigationApp.Main, ModuleA, ModuleB and NavigationApp.Infrastructure (and what
// 028's DependentViewRegionBehavior needs): regions that hold views, navigation requests, the
// AutoWireViewModel attached property and the application start sequence.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using Prism.Ioc;
using Prism.Modularity;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Mvvm")]
[assembly: XmlnsPrefix("http://prismlibrary.com/", "prism")]

namespace Prism.Regions
{
    public class NavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        readonly List<KeyValuePair<string, object>> entries = new List<KeyValuePair<string, object>>();

        public void Add(string key, object value) => entries.Add(new KeyValuePair<string, object>(key, value));

        public object this[string key] => entries.FirstOrDefault(e => string.Equals(e.Key, key, StringComparison.Ordinal)).Value;

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => entries.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class NavigationContext
    {
        public NavigationContext(IRegion region, Uri uri, NavigationParameters parameters)
        {
            // Prism also merges query-string parameters from the URI into Parameters; this stub
            // keeps only the ones passed in.
            Region = region; Uri = uri; Parameters = parameters ?? new NavigationParameters();
        }
        public IRegion Region { get; }
        public Uri Uri { get; }
        public NavigationParameters Parameters { get; }
    }

    public class NavigationResult
    {
        public NavigationResult(NavigationContext context, bool? result) { Context = context; Result = result; }
        public NavigationResult(NavigationContext context, Exception error) { Context = context; Error = error; Result = false; }
        public bool? Result { get; }
        public Exception Error { get; }
        public NavigationContext Context { get; }
    }

    public interface INavigationAware
    {
        void OnNavigatedTo(NavigationContext navigationContext);
        bool IsNavigationTarget(NavigationContext navigationContext);
        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    public interface IConfirmNavigationRequest : INavigationAware
    {
        void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback);
    }

    public interface IViewsCollection : IEnumerable<object>, INotifyCollectionChanged { }

    public interface IRegion
    {
        string Name { get; set; }
        IViewsCollection Views { get; }
        IRegionManager RegionManager { get; set; }
        IRegionManager Add(object view);
        void Remove(object view);
        object ActiveView { get; }
    }

    public interface IRegionCollection : IEnumerable<IRegion>
    {
        IRegion this[string regionName] { get; }
        void Add(IRegion region);
        bool ContainsRegionWithName(string regionName);
    }

    public interface IRegionManager
    {
        IRegionCollection Regions { get; }
        IRegionManager CreateRegionManager();
        void RequestNavigate(string regionName, string source);
        void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback);
        void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters);
    }

    public interface IRegionBehavior
    {
        IRegion Region { get; set; }
        void Attach();
    }

    public abstract class RegionBehavior : IRegionBehavior
    {
        public IRegion Region { get; set; }
        public void Attach() => OnAttach();
        protected abstract void OnAttach();
    }

    public interface IRegionBehaviorFactory
    {
        void AddIfMissing(string behaviorKey, Type behaviorType);
        IEnumerable<string> Keys { get; }
        IRegionBehavior CreateFromKey(string key);
    }

    public class RegionBehaviorFactory : IRegionBehaviorFactory
    {
        readonly Dictionary<string, Type> behaviors = new Dictionary<string, Type>();
        public void AddIfMissing(string behaviorKey, Type behaviorType)
        {
            if (!behaviors.ContainsKey(behaviorKey)) behaviors.Add(behaviorKey, behaviorType);
        }
        public IEnumerable<string> Keys => behaviors.Keys;
        /// <summary>
        /// Behaviors are made with Activator.CreateInstance, so each needs a public parameterless
        /// constructor; Prism resolves them from the container.
        /// </summary>
        public IRegionBehavior CreateFromKey(string key) => (IRegionBehavior)Activator.CreateInstance(behaviors[key]);
    }

    class ViewsCollection : ObservableCollection<object>, IViewsCollection { }

    public class Region : IRegion
    {
        readonly ViewsCollection views = new ViewsCollection();
        public string Name { get; set; }
        public IViewsCollection Views => views;
        public IRegionManager RegionManager { get; set; }
        public object ActiveView { get; private set; }

        public IRegionManager Add(object view)
        {
            // A duplicate view is added again here, where Prism throws InvalidOperationException,
            // and the first view added becomes active, which Prism's Region does not do on Add.
            views.Add(view);
            if (ActiveView == null) ActiveView = view;
            return RegionManager;
        }

        public void Remove(object view)
        {
            views.Remove(view);
            if (ReferenceEquals(ActiveView, view)) ActiveView = views.FirstOrDefault();
        }

        /// The views registered for navigation are found by name through RegionManager.ViewFactory.
        internal NavigationResult Navigate(string source, NavigationParameters parameters)
        {
            var context = new NavigationContext(this, new Uri(source, UriKind.RelativeOrAbsolute), parameters);
            try
            {
                // Only the short type name is matched, and only the view or else its DataContext
                // is asked; Prism also matches the full type name and asks both view and view
                // model.
                var existing = views.FirstOrDefault(v => v.GetType().Name == source
                    && (!(AsAware(v) is INavigationAware a) || a.IsNavigationTarget(context)));
                var view = existing ?? Prism.Regions.RegionManager.ViewFactory?.Invoke(source);
                if (view == null) return new NavigationResult(context, new InvalidOperationException("No view registered for navigation as " + source));
                // ConfirmNavigationRequest is never called, so the active view cannot veto leaving
                // as it can in Prism.
                if (ActiveView != null && AsAware(ActiveView) is INavigationAware from) from.OnNavigatedFrom(context);
                if (existing == null) views.Add(view);
                ActiveView = view;
                (AsAware(view) as INavigationAware)?.OnNavigatedTo(context);
                return new NavigationResult(context, true);
            }
            catch (Exception ex)
            {
                return new NavigationResult(context, ex);
            }
        }

        static object AsAware(object view) => view is INavigationAware ? view : (view as FrameworkElement)?.DataContext;
    }

    class RegionCollection : IRegionCollection
    {
        readonly Dictionary<string, IRegion> regions = new Dictionary<string, IRegion>();
        readonly IRegionManager owner;
        public RegionCollection(IRegionManager owner) { this.owner = owner; }

        public IRegion this[string regionName]
        {
            get
            {
                if (!regions.TryGetValue(regionName, out var r))
                    throw new KeyNotFoundException("The region manager does not contain the " + regionName + " region.");
                return r;
            }
        }

        public void Add(IRegion region)
        {
            region.RegionManager = owner;
            regions.Add(region.Name, region);
            // Prism attaches default behaviors in the region adapter, not in Regions.Add, so there
            // a region added in code gets none.
            foreach (var key in RegionManager.DefaultBehaviors.Keys)
            {
                var behavior = RegionManager.DefaultBehaviors.CreateFromKey(key);
                behavior.Region = region;
                behavior.Attach();
            }
        }

        public bool ContainsRegionWithName(string regionName) => regions.ContainsKey(regionName);
        public IEnumerator<IRegion> GetEnumerator() => regions.Values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class RegionManager : IRegionManager
    {
        /// Set by the application: creates a view registered for navigation from its name.
        public static Func<string, object> ViewFactory { get; set; }
        public static IRegionBehaviorFactory DefaultBehaviors { get; set; } = new RegionBehaviorFactory();

        public RegionManager() { Regions = new RegionCollection(this); }

        public IRegionCollection Regions { get; }

        public IRegionManager CreateRegionManager() => new RegionManager();

        public void RequestNavigate(string regionName, string source) => RequestNavigate(regionName, source, (Action<NavigationResult>)null);

        /// <summary>
        /// A null callback is allowed here; Prism throws ArgumentNullException.
        /// </summary>
        public void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback)
            => Navigate(regionName, source, null, navigationCallback);

        public void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters)
            => Navigate(regionName, source, navigationParameters, null);

        void Navigate(string regionName, string source, NavigationParameters parameters, Action<NavigationResult> callback)
        {
            // Prism does not create a region that does not exist yet; it passes a NavigationResult
            // with Result false to the callback.
            if (!Regions.ContainsRegionWithName(regionName)) Regions.Add(new Region { Name = regionName });
            var result = ((Region)Regions[regionName]).Navigate(source, parameters);
            callback?.Invoke(result);
        }

        /// The application's region manager, which the regions named in XAML join.
        public static RegionManager Default { get; } = new RegionManager();

        // XAML: prism:RegionManager.RegionName="..." names a region hosted by a control.
        public static readonly DependencyProperty RegionNameProperty =
            DependencyProperty.RegisterAttached("RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, (d, e) =>
            {
                var name = e.NewValue as string;
                // The region always joins RegionManager.Default and its host control never shows
                // the views; Prism creates it through a region adapter once the control loads, in
                // the control's region manager.
                if (!string.IsNullOrEmpty(name) && !Default.Regions.ContainsRegionWithName(name)) Default.Regions.Add(new Region { Name = name });
            }));
        public static void SetRegionName(DependencyObject target, string value) => target.SetValue(RegionNameProperty, value);
        public static string GetRegionName(DependencyObject target) => (string)target.GetValue(RegionNameProperty);

        public static readonly DependencyProperty RegionManagerProperty =
            DependencyProperty.RegisterAttached("RegionManager", typeof(IRegionManager), typeof(RegionManager), new PropertyMetadata(null));
        public static void SetRegionManager(DependencyObject target, IRegionManager value) => target.SetValue(RegionManagerProperty, value);
        public static IRegionManager GetRegionManager(DependencyObject target) => (IRegionManager)target.GetValue(RegionManagerProperty);
    }
}

namespace Prism.Mvvm
{
    /// XAML: prism:ViewModelLocator.AutoWireViewModel="True" sets the view's DataContext to its view model,
    /// found by convention (Views.XView -> ViewModels.XViewModel) and made by ViewModelFactory.
    public static class ViewModelLocator
    {
        public static Func<Type, object> ViewModelFactory { get; set; } = Activator.CreateInstance;

        public static readonly DependencyProperty AutoWireViewModelProperty =
            DependencyProperty.RegisterAttached("AutoWireViewModel", typeof(bool?), typeof(ViewModelLocator),
                new PropertyMetadata(null, (d, e) => { if ((bool?)e.NewValue == true) AutoWire(d); }));

        public static bool? GetAutoWireViewModel(DependencyObject obj) => (bool?)obj.GetValue(AutoWireViewModelProperty);
        public static void SetAutoWireViewModel(DependencyObject obj, bool? value) => obj.SetValue(AutoWireViewModelProperty, value);

        public static Type ViewModelTypeFor(Type viewType)
        {
            var name = viewType.FullName.Replace(".Views.", ".ViewModels.");
            name += name.EndsWith("View") ? "Model" : "ViewModel";
            return viewType.Assembly.GetType(name);
        }

        static void AutoWire(DependencyObject view)
        {
            var vm = ViewModelTypeFor(view.GetType());
            if (vm != null && view is FrameworkElement fe) fe.DataContext = ViewModelFactory(vm);
        }
    }
}

namespace Prism.Ioc
{
    public static class NavigationRegistrationExtensions
    {
        /// Registers a view to be created by name when a region navigates to it.
        public static IContainerRegistry RegisterForNavigation<TView>(this IContainerRegistry registry)
            => registry.Register(typeof(object), typeof(TView), typeof(TView).Name);
    }
}

namespace Prism
{
    /// The start sequence: container, registrations, module catalog, region behaviors, modules, shell.
    public abstract class PrismApplicationBase : Application
    {
        public IContainerProvider Container { get; private set; }

        protected abstract IContainerRegistry CreateContainer();
        protected abstract Window CreateShell();
        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);
        protected virtual void ConfigureModuleCatalog(IModuleCatalog moduleCatalog) { }
        protected virtual void ConfigureDefaultRegionBehaviors(Prism.Regions.IRegionBehaviorFactory regionBehaviors) { }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var registry = CreateContainer();
            Container = (IContainerProvider)registry;
            RegisterTypes(registry);
            // Prism calls this after ConfigureModuleCatalog.
            ConfigureDefaultRegionBehaviors(Prism.Regions.RegionManager.DefaultBehaviors);
            var catalog = new ModuleCatalog();
            ConfigureModuleCatalog(catalog);
            var modules = catalog.Modules.Select(t => (IModule)Container.Resolve(t)).ToList();
            // Module registration runs before CreateShell and ignores InitializationMode; Prism
            // creates the shell first and loads only WhenAvailable modules at startup.
            foreach (var m in modules) m.RegisterTypes(registry);
            var shell = CreateShell();
            foreach (var m in modules) m.OnInitialized(Container);
            MainWindow = shell;
            shell?.Show();
        }
    }
}
