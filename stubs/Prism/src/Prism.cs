// Stand-in for the MVVM/modularity core library (assembly Prism), written from the calls made by
// NavigationApp.Main, ModuleA, ModuleB and NavigationApp.Infrastructure.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(this, args);
        }
    }
}

namespace Prism.Commands
{
    public abstract class DelegateCommandBase : ICommand
    {
        public event EventHandler CanExecuteChanged;

        protected abstract void Execute(object parameter);
        protected abstract bool CanExecute(object parameter);

        void ICommand.Execute(object parameter) => Execute(parameter);
        bool ICommand.CanExecute(object parameter) => CanExecute(parameter);

        /// <summary>
        /// Raised directly on the calling thread; Prism posts it to the SynchronizationContext
        /// captured at construction when called from another context.
        /// </summary>
        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public class DelegateCommand : DelegateCommandBase
    {
        readonly Action execute;
        readonly Func<bool> canExecute;

        public DelegateCommand(Action executeMethod) : this(executeMethod, () => true) { }

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            canExecute = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        public void Execute() => execute();
        public bool CanExecute() => canExecute();
        protected override void Execute(object parameter) => Execute();
        protected override bool CanExecute(object parameter) => CanExecute();
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        readonly Action<T> execute;
        readonly Func<T, bool> canExecute;

        public DelegateCommand(Action<T> executeMethod) : this(executeMethod, _ => true) { }

        /// <summary>
        /// T is not checked here; Prism throws InvalidCastException when T is a non-nullable value
        /// type.
        /// </summary>
        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            canExecute = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        public void Execute(T parameter) => execute(parameter);
        public bool CanExecute(T parameter) => canExecute(parameter);
        protected override void Execute(object parameter) => Execute((T)parameter);
        protected override bool CanExecute(object parameter) => CanExecute((T)parameter);
    }

    /// Executes every registered command with the same parameter.
    public class CompositeCommand : ICommand
    {
        readonly List<ICommand> commands = new List<ICommand>();
        public event EventHandler CanExecuteChanged;

        public virtual void RegisterCommand(ICommand command)
        {
            if (command == this) throw new ArgumentException("Cannot register a CompositeCommand in itself.");
            lock (commands)
            {
                if (commands.Contains(command)) throw new InvalidOperationException("Command already registered.");
                // The added command's CanExecuteChanged is not subscribed, so its changes do not
                // reach this command as they do in Prism.
                commands.Add(command);
            }
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public virtual bool CanExecute(object parameter)
        {
            ICommand[] list;
            lock (commands) list = commands.ToArray();
            foreach (var c in list) if (!c.CanExecute(parameter)) return false;
            return list.Length > 0;
        }

        public virtual void Execute(object parameter)
        {
            ICommand[] list;
            lock (commands) list = commands.ToArray();
            foreach (var c in list) c.Execute(parameter);
        }
    }
}

namespace Prism.Events
{
    /// <summary>
    /// Empty in this stub; Prism's IEventAggregator offers GetEvent.
    /// </summary>
    public interface IEventAggregator { }
}

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        IContainerRegistry Register(Type from, Type to);
        IContainerRegistry Register(Type from, Type to, string name);
        IContainerRegistry RegisterSingleton(Type from, Type to);
    }

    public interface IContainerProvider
    {
        object Resolve(Type type);
    }

    public static class ContainerRegistryExtensions
    {
        public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom
            => registry.Register(typeof(TFrom), typeof(TTo));

        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom
            => registry.RegisterSingleton(typeof(TFrom), typeof(TTo));
    }

    public static class ContainerProviderExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));
    }
}

namespace Prism.Modularity
{
    public enum InitializationMode { WhenAvailable, OnDemand }

    public interface IModule
    {
        void RegisterTypes(Prism.Ioc.IContainerRegistry containerRegistry);
        void OnInitialized(Prism.Ioc.IContainerProvider containerProvider);
    }

    public interface IModuleCatalog
    {
        IModuleCatalog AddModule(Type moduleType, InitializationMode mode);
        IEnumerable<Type> Modules { get; }
    }

    public class ModuleCatalog : IModuleCatalog
    {
        readonly List<Type> modules = new List<Type>();
        public IEnumerable<Type> Modules => modules;
        public IModuleCatalog AddModule(Type moduleType, InitializationMode mode)
        {
            // InitializationMode is ignored and a duplicate type is silently skipped; Prism raises
            // DuplicateModuleException when the catalog is validated.
            if (!modules.Contains(moduleType)) modules.Add(moduleType);
            return this;
        }
    }

    public static class ModuleCatalogExtensions
    {
        public static IModuleCatalog AddModule<T>(this IModuleCatalog catalog, InitializationMode mode) where T : IModule
            => catalog.AddModule(typeof(T), mode);
    }
}

namespace Prism.Events
{
    public class EventAggregator : IEventAggregator { }
}
