// Stand-in for the Ninject container (kernel, modules, bindings, convention binding and Func<T>
// auto-factories): a small reflection container with just the members the project's code calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Ninject.Activation;
using Ninject.Extensions.Conventions.Syntax;
using Ninject.Modules;
using Ninject.Syntax;

namespace Ninject
{
    public interface IKernel : IDisposable
    {
        IBindingToSyntax<T> Bind<T>();
        IBindingToSyntax<T> Rebind<T>();
        void Load(Assembly assembly);
        object Get(Type service);
    }

    public static class ResolutionExtensions
    {
        public static T Get<T>(this IKernel kernel) => (T)kernel.Get(typeof(T));
    }

    /// <summary>
    /// Resolves bound services, Func&lt;T&gt; factories and unbound concrete classes (through the
    /// constructor with the most resolvable parameters). Bindings are transient unless in singleton scope.
    /// </summary>
    public class StandardKernel : IKernel
    {
        internal class Binding
        {
            public Func<IContext, object> Factory;
            public bool Singleton;
            public object Instance;
            public readonly object Sync = new object();
        }

        private readonly Dictionary<Type, Binding> bindings = new Dictionary<Type, Binding>();
        private readonly object sync = new object();

        public StandardKernel()
        {
            var self = new Binding { Factory = ctx => this };
            bindings[typeof(IKernel)] = self;
        }

        public IBindingToSyntax<T> Bind<T>()
        {
            var binding = new Binding();
            // A second Bind for the same service replaces the first binding in this stub, whereas
            // Ninject keeps both and then throws an ActivationException on Get because more than
            // one matching binding is available.
            lock (sync) bindings[typeof(T)] = binding;
            return new BindingSyntax<T>(this, binding);
        }

        public IBindingToSyntax<T> Rebind<T>()
        {
            lock (sync) bindings.Remove(typeof(T));
            return Bind<T>();
        }

        internal void BindType(Type service, Type implementation)
        {
            lock (sync) bindings[service] = new Binding { Factory = ctx => Create(implementation) };
        }

        internal void BindConvention(Action<IFromSyntax> convention)
        {
            var syntax = new ConventionSyntax();
            convention(syntax);
            foreach (var pair in syntax.Pairs) BindType(pair.Key, pair.Value);
        }

        public void Load(Assembly assembly)
        {
            foreach (var type in assembly.GetTypes().Where(t => typeof(NinjectModule).IsAssignableFrom(t) && !t.IsAbstract))
            {
                var module = (NinjectModule)Activator.CreateInstance(type);
                module.Kernel = this;
                module.Load();
            }
        }

        public object Get(Type service)
        {
            var value = TryGet(service);
            if (value == null) throw new ActivationException("Error activating " + service.FullName + ": no matching bindings are available.");
            return value;
        }

        private bool CanResolve(Type service)
        {
            lock (sync) if (bindings.ContainsKey(service)) return true;
            if (service.IsGenericType && service.GetGenericTypeDefinition() == typeof(Func<>)) return true;
            return IsSelfBindable(service);
        }

        private static bool IsSelfBindable(Type type) =>
            type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && type != typeof(string);

        private object TryGet(Type service)
        {
            Binding binding;
            lock (sync) bindings.TryGetValue(service, out binding);
            if (binding != null)
            {
                if (!binding.Singleton) return binding.Factory(new Context(this));
                lock (binding.Sync)
                {
                    if (binding.Instance == null) binding.Instance = binding.Factory(new Context(this));
                    return binding.Instance;
                }
            }
            if (service.IsGenericType && service.GetGenericTypeDefinition() == typeof(Func<>))
            {
                var target = service.GetGenericArguments()[0];
                var call = System.Linq.Expressions.Expression.Call(
                    System.Linq.Expressions.Expression.Constant(this), typeof(StandardKernel).GetMethod(nameof(Get)),
                    System.Linq.Expressions.Expression.Constant(target));
                return System.Linq.Expressions.Expression.Lambda(service, System.Linq.Expressions.Expression.Convert(call, target)).Compile();
            }
            return IsSelfBindable(service) ? Create(service) : null;
        }

        internal object Create(Type implementation)
        {
            var ctor = implementation.GetConstructors()
                .Where(c => c.GetParameters().All(p => CanResolve(p.ParameterType)))
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault();
            if (ctor == null) throw new ActivationException("Error activating " + implementation.FullName + ": no constructor whose parameters can be resolved.");
            return ctor.Invoke(ctor.GetParameters().Select(p => Get(p.ParameterType)).ToArray());
        }

        public void Dispose()
        {
            List<Binding> all;
            lock (sync) all = bindings.Values.ToList();
            foreach (var b in all)
                if (b.Instance is IDisposable d && !ReferenceEquals(d, this)) d.Dispose();
        }
    }

    public class ActivationException : Exception
    {
        public ActivationException(string message) : base(message) { }
    }

    internal class BindingSyntax<T> : IBindingToSyntax<T>, IBindingWhenInNamedWithOrOnSyntax<T>
    {
        private readonly StandardKernel kernel;
        private readonly StandardKernel.Binding binding;

        public BindingSyntax(StandardKernel kernel, StandardKernel.Binding binding)
        {
            this.kernel = kernel;
            this.binding = binding;
            binding.Factory = ctx => kernel.Create(typeof(T));
        }

        public IBindingWhenInNamedWithOrOnSyntax<TImplementation> To<TImplementation>() where TImplementation : T
        {
            binding.Factory = ctx => kernel.Create(typeof(TImplementation));
            return new BindingSyntax<TImplementation>(kernel, binding, true);
        }

        private BindingSyntax(StandardKernel kernel, StandardKernel.Binding binding, bool keep)
        {
            this.kernel = kernel;
            this.binding = binding;
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> ToMethod(Func<IContext, T> method)
        {
            binding.Factory = ctx => method(ctx);
            return this;
        }

        public IBindingWhenInNamedWithOrOnSyntax<TImplementation> ToMethod<TImplementation>(Func<IContext, TImplementation> method) where TImplementation : T
        {
            binding.Factory = ctx => method(ctx);
            return new BindingSyntax<TImplementation>(kernel, binding, true);
        }

        /// <summary>
        /// The scope call ends the chain here, whereas Ninject's InSingletonScope returns syntax
        /// for further calls such as Named or OnActivation.
        /// </summary>
        public void InSingletonScope()
        {
            binding.Singleton = true;
        }
    }
}

namespace Ninject.Activation
{
    public interface IContext
    {
        IKernel Kernel { get; }
    }

    internal class Context : IContext
    {
        public Context(IKernel kernel) { Kernel = kernel; }
        public IKernel Kernel { get; }
    }
}

namespace Ninject.Syntax
{
    using Ninject.Activation;

    public interface IBindingToSyntax<T>
    {
        IBindingWhenInNamedWithOrOnSyntax<TImplementation> To<TImplementation>() where TImplementation : T;
        IBindingWhenInNamedWithOrOnSyntax<T> ToMethod(Func<IContext, T> method);
        IBindingWhenInNamedWithOrOnSyntax<TImplementation> ToMethod<TImplementation>(Func<IContext, TImplementation> method) where TImplementation : T;
    }

    public interface IBindingWhenInNamedWithOrOnSyntax<T>
    {
        void InSingletonScope();
    }
}

namespace Ninject.Modules
{
    using Ninject.Syntax;

    /// <summary>A group of bindings loaded into a kernel by Kernel.Load(assembly).</summary>
    public abstract class NinjectModule
    {
        public IKernel Kernel { get; set; }
        public abstract void Load();
        /// <summary>
        /// Rebind is the only binding method offered to modules in this stub, whereas Ninject's
        /// NinjectModule also provides Bind and Unbind.
        /// </summary>
        protected IBindingToSyntax<T> Rebind<T>() => Kernel.Rebind<T>();
    }
}

namespace Ninject.Extensions.Conventions
{
    using Ninject.Extensions.Conventions.Syntax;

    public static class ExtensionsForIKernel
    {
        /// <summary>Adds the bindings a convention selects.</summary>
        public static void Bind(this IKernel kernel, Action<IFromSyntax> configure) => ((StandardKernel)kernel).BindConvention(configure);
    }
}

namespace Ninject.Extensions.Conventions.Syntax
{
    /// <summary>Convention binding: x.FromThisAssembly().SelectAllClasses().BindDefaultInterface().</summary>
    public interface IFromSyntax
    {
        IIncludingNonPublicTypesSelectSyntax FromThisAssembly();
    }

    public interface IIncludingNonPublicTypesSelectSyntax
    {
        IJoinFilterWhereExcludeIncludeBindSyntax SelectAllClasses();
    }

    public interface IJoinFilterWhereExcludeIncludeBindSyntax
    {
        /// <summary>Binds each class C to its interface named IC.</summary>
        void BindDefaultInterface();
    }

    internal class ConventionSyntax : IFromSyntax, IIncludingNonPublicTypesSelectSyntax, IJoinFilterWhereExcludeIncludeBindSyntax
    {
        private Assembly assembly;
        private List<Type> classes = new List<Type>();
        public readonly List<KeyValuePair<Type, Type>> Pairs = new List<KeyValuePair<Type, Type>>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IIncludingNonPublicTypesSelectSyntax FromThisAssembly()
        {
            assembly = Assembly.GetCallingAssembly();
            return this;
        }

        public IJoinFilterWhereExcludeIncludeBindSyntax SelectAllClasses()
        {
            classes = assembly.GetTypes().Where(t => t.IsClass && t.IsPublic && !t.IsAbstract && !t.ContainsGenericParameters).ToList();
            return this;
        }

        public void BindDefaultInterface()
        {
            foreach (var c in classes)
                foreach (var i in c.GetInterfaces().Where(i => i.Name == "I" + c.Name))
                    Pairs.Add(new KeyValuePair<Type, Type>(i, c));
        }
    }
}
