// Stand-in for the add-in runtime that the mail client loads add-ins through (the host can't be
// had here). The host makes a Factory and a service provider that hands out the mail client's
// Application, constructs the add-in class with them, and calls Start: Initialize, then the data
// bindings, then FinishInitialization, which raises Startup. Stop raises Shutdown.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Office.Tools.Ribbon;

namespace Microsoft.Office.Tools.Outlook
{
    public interface IFormRegion { }

    public class FormRegionCollectionBase : ReadOnlyCollection<IFormRegion>
    {
        public FormRegionCollectionBase(IList<IFormRegion> list) : base(list) { }
    }

    public class Factory
    {
        private readonly RibbonFactory ribbonFactory = new RibbonFactory();

        public RibbonFactory GetRibbonFactory() { return ribbonFactory; }

        public CustomTaskPaneCollection CreateCustomTaskPaneCollection(IServiceProvider serviceProvider, object hostItem, string primaryCookie, string identifier, object containerComponent)
        {
            return new CustomTaskPaneCollection();
        }
    }

    /// <summary>The add-in's cached data; this host keeps none.</summary>
    public class CachedDataHost
    {
        public bool IsCacheInitialized { get { return false; } }
        public void FillCachedData(object hostItem) { }
        public void StartCaching(object hostItem, string memberName) { }
        public void StopCaching(object hostItem, string memberName) { }
        public bool IsCached(object hostItem, string memberName) { return false; }
        public bool NeedsFill(object hostItem, string memberName) { return false; }
    }

    public abstract class OutlookAddInBase
    {
        private readonly IServiceProvider serviceProvider;

        protected OutlookAddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            this.serviceProvider = serviceProvider;
            Identifier = identifier;
        }

        public string Identifier { get; }
        public event EventHandler Startup;
        public event EventHandler Shutdown;
        protected CachedDataHost DataHost { get { return null; } }

        /// <summary>The host loads the add-in: what the add-in runtime does after constructing it.</summary>
        public void Start()
        {
            Initialize();
            InitializeDataBindings();
            FinishInitialization();
        }

        /// <summary>The host unloads the add-in.</summary>
        public void Stop() { OnShutdown(); }

        protected virtual void Initialize() { }
        protected virtual void InitializeDataBindings() { }
        protected virtual void FinishInitialization() { OnStartup(); }
        protected virtual void OnStartup() { Startup?.Invoke(this, EventArgs.Empty); }
        protected virtual void OnShutdown() { Shutdown?.Invoke(this, EventArgs.Empty); }
        protected void BeginInit() { }
        protected void EndInit() { }

        protected T GetHostItem<T>(Type type, string cookie)
        {
            return (T)serviceProvider.GetService(type);
        }

        public FormRegionCollectionBase GetFormRegions(object window, Type collectionType)
        {
            return (FormRegionCollectionBase)Activator.CreateInstance(collectionType, (IList<IFormRegion>)new List<IFormRegion>());
        }
    }
}
