// Stand-in for the Topshelf service host library: only the members the project's services call.
// It runs the service in the console: construct, start, wait for Ctrl-C / SIGTERM (or HostControl.Stop), stop.
// Installing as a Windows service is not available here; mono-service or this console host stands in.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Topshelf.HostConfigurators;
using Topshelf.Hosts;
using Topshelf.Logging;
using Topshelf.ServiceConfigurators;

namespace Topshelf
{
    public interface ServiceControl
    {
        bool Start(HostControl hostControl);
        bool Stop(HostControl hostControl);
    }

    public interface HostControl
    {
        void Stop();
        void Stop(TopshelfExitCode exitCode);
    }

    public enum TopshelfExitCode
    {
        Ok = 0,
        AbnormalExit = 1,
        ServiceNotInstalled = 2,
        StartServiceFailed = 3,
        StopServiceFailed = 4,
        UnhandledServiceException = 5,
        NotSupported = 6,
    }

    public interface Host
    {
        TopshelfExitCode Run();
    }

    public interface HostSettings
    {
        string Name { get; }
        string DisplayName { get; }
        string Description { get; }
        TimeSpan StartTimeout { get; }
        TimeSpan StopTimeout { get; }
    }

    public interface HostConfigurator
    {
        void SetDescription(string description);
        void SetDisplayName(string name);
        void SetServiceName(string name);
        void SetStartTimeout(TimeSpan startTimeOut);
        void SetStopTimeout(TimeSpan stopTimeOut);
        void RunAsLocalSystem();
        void StartAutomatically();
        void EnableServiceRecovery(Action<ServiceRecoveryConfigurator> configure);
        void UseServiceBuilder(Func<HostSettings, ServiceHandle> serviceFactory);
    }

    public interface ServiceRecoveryConfigurator
    {
        ServiceRecoveryConfigurator RestartService(int delayInMinutes);
    }

    /// <summary>The built service as the host drives it.</summary>
    public interface ServiceHandle : IDisposable
    {
        bool Start(HostControl hostControl);
        bool Stop(HostControl hostControl);
    }

    public static class HostFactory
    {
        public static Host New(Action<HostConfigurator> configure)
        {
            var configurator = new HostConfiguratorImpl();
            configure(configurator);
            return configurator.CreateHost();
        }

        public static TopshelfExitCode Run(Action<HostConfigurator> configure)
        {
            try
            {
                return New(configure).Run();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("The service terminated abnormally: " + ex);
                return TopshelfExitCode.AbnormalExit;
            }
        }
    }

    public static class HostConfiguratorExtensions
    {
        public static HostConfigurator Service<T>(this HostConfigurator configurator)
            where T : class, ServiceControl, new()
        {
            return Service(configurator, () => new T());
        }

        public static HostConfigurator Service<T>(this HostConfigurator configurator, Func<T> serviceFactory)
            where T : class, ServiceControl
        {
            return Service<T>(configurator, s =>
            {
                s.ConstructUsing(serviceFactory);
                s.WhenStarted((svc, hc) => svc.Start(hc));
                s.WhenStopped((svc, hc) => svc.Stop(hc));
            });
        }

        public static HostConfigurator Service<T>(this HostConfigurator configurator, Action<ServiceConfigurator<T>> callback)
            where T : class
        {
            var serviceConfigurator = new DelegateServiceConfigurator<T>();
            callback(serviceConfigurator);
            configurator.UseServiceBuilder(settings => serviceConfigurator.Build(settings));
            return configurator;
        }

        /// <summary>Takes the service name, display name and description from the entry assembly's attributes.</summary>
        public static HostConfigurator UseAssemblyInfoForServiceInfo(this HostConfigurator configurator)
        {
            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly();
            string title = assembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title;
            string description = assembly.GetCustomAttribute<AssemblyDescriptionAttribute>()?.Description;
            string name = string.IsNullOrEmpty(title) ? assembly.GetName().Name : title;
            configurator.SetServiceName(name.Replace(" ", ""));
            configurator.SetDisplayName(name);
            if (!string.IsNullOrEmpty(description))
                configurator.SetDescription(description);
            return configurator;
        }
    }

    public static class ServiceConfiguratorExtensions
    {
        public static ServiceConfigurator<T> WhenStarted<T>(this ServiceConfigurator<T> configurator, Action<T> callback)
            where T : class
        {
            configurator.WhenStarted((svc, hc) => { callback(svc); return true; });
            return configurator;
        }

        public static ServiceConfigurator<T> WhenStopped<T>(this ServiceConfigurator<T> configurator, Action<T> callback)
            where T : class
        {
            configurator.WhenStopped((svc, hc) => { callback(svc); return true; });
            return configurator;
        }
    }
}

namespace Topshelf.ServiceConfigurators
{
    public interface ServiceConfigurator<T> where T : class
    {
        void ConstructUsing(Func<T> serviceFactory);
        void ConstructUsing(Func<HostSettings, T> serviceFactory);
        void WhenStarted(Func<T, HostControl, bool> start);
        void WhenStopped(Func<T, HostControl, bool> stop);
    }

    class DelegateServiceConfigurator<T> : ServiceConfigurator<T> where T : class
    {
        Func<HostSettings, T> factory;
        Func<T, HostControl, bool> start;
        Func<T, HostControl, bool> stop;

        public void ConstructUsing(Func<T> serviceFactory) { factory = _ => serviceFactory(); }
        public void ConstructUsing(Func<HostSettings, T> serviceFactory) { factory = serviceFactory; }
        public void WhenStarted(Func<T, HostControl, bool> start) { this.start = start; }
        public void WhenStopped(Func<T, HostControl, bool> stop) { this.stop = stop; }

        public ServiceHandle Build(HostSettings settings)
        {
            if (factory == null)
                throw new InvalidOperationException("No service factory was given for " + typeof(T).Name + " (ConstructUsing).");
            if (start == null || stop == null)
                throw new InvalidOperationException("WhenStarted and WhenStopped must both be given for " + typeof(T).Name + ".");
            return new DelegateServiceHandle(settings, factory, start, stop);
        }

        class DelegateServiceHandle : ServiceHandle
        {
            readonly HostSettings settings;
            readonly Func<HostSettings, T> factory;
            readonly Func<T, HostControl, bool> start;
            readonly Func<T, HostControl, bool> stop;
            T service;

            public DelegateServiceHandle(HostSettings settings, Func<HostSettings, T> factory,
                Func<T, HostControl, bool> start, Func<T, HostControl, bool> stop)
            {
                this.settings = settings; this.factory = factory; this.start = start; this.stop = stop;
            }

            public bool Start(HostControl hostControl)
            {
                if (service == null)
                    service = factory(settings);
                return start(service, hostControl);
            }

            public bool Stop(HostControl hostControl) => service == null || stop(service, hostControl);

            public void Dispose() => (service as IDisposable)?.Dispose();
        }
    }
}

namespace Topshelf.HostConfigurators
{
    class HostConfiguratorImpl : HostConfigurator, HostSettings
    {
        Func<HostSettings, ServiceHandle> serviceFactory;

        public string Name { get; private set; } = "TopshelfService";
        public string DisplayName { get; private set; }
        public string Description { get; private set; }
        public TimeSpan StartTimeout { get; private set; } = TimeSpan.FromSeconds(10);
        public TimeSpan StopTimeout { get; private set; } = TimeSpan.FromSeconds(10);

        public void SetDescription(string description) => Description = description;
        public void SetDisplayName(string name) => DisplayName = name;
        public void SetServiceName(string name) => Name = name;
        public void SetStartTimeout(TimeSpan startTimeOut) => StartTimeout = startTimeOut;
        public void SetStopTimeout(TimeSpan stopTimeOut) => StopTimeout = stopTimeOut;
        // Account and start mode matter only to the Windows service manager.
        public void RunAsLocalSystem() { }
        public void StartAutomatically() { }
        public void UseServiceBuilder(Func<HostSettings, ServiceHandle> factory) => serviceFactory = factory;

        // Recovery (restarts on failure) matters only to the Windows service manager.
        public void EnableServiceRecovery(Action<ServiceRecoveryConfigurator> configure)
        {
            var recovery = new Recovery();
            configure(recovery);
        }

        class Recovery : ServiceRecoveryConfigurator
        {
            public ServiceRecoveryConfigurator RestartService(int delayInMinutes) => this;
        }

        public Host CreateHost()
        {
            if (serviceFactory == null)
                throw new InvalidOperationException("No service was configured (HostConfigurator.Service<T>).");
            if (DisplayName == null) DisplayName = Name;

            string[] args = Environment.GetCommandLineArgs();
            string verb = "run";
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i].StartsWith("-")) continue;
                verb = args[i].ToLowerInvariant();
                break;
            }
            // Only 'run' is handled. The install, uninstall, start and stop commands that Topshelf
            // carries out through the Windows service manager all return NotSupported here.
            if (verb == "run")
                return new ConsoleRunHost(this, serviceFactory(this));
            return new UnsupportedHost(this, verb);
        }
    }

    class UnsupportedHost : Host
    {
        readonly HostSettings settings; readonly string verb;
        public UnsupportedHost(HostSettings settings, string verb) { this.settings = settings; this.verb = verb; }
        public TopshelfExitCode Run()
        {
            Console.Error.WriteLine($"{settings.Name}: '{verb}' needs the Windows service manager; only 'run' (console) is available here.");
            return TopshelfExitCode.NotSupported;
        }
    }
}

namespace Topshelf.Hosts
{
    /// <summary>Runs the service in the console until Ctrl-C, SIGTERM or HostControl.Stop.</summary>
    public class ConsoleRunHost : Host, HostControl
    {
        readonly HostSettings settings;
        readonly ServiceHandle service;
        readonly ManualResetEvent exit = new ManualResetEvent(false);
        TopshelfExitCode exitCode = TopshelfExitCode.Ok;
        readonly LogWriter log = HostLogger.Get<ConsoleRunHost>();

        public ConsoleRunHost(HostSettings settings, ServiceHandle service)
        {
            this.settings = settings;
            this.service = service;
        }

        public TopshelfExitCode Run()
        {
            ConsoleCancelEventHandler onCancel = (s, e) => { e.Cancel = true; log.Info("Control+C detected, stopping"); Stop(); };
            Console.CancelKeyPress += onCancel;
            var signals = WatchUnixSignals();
            try
            {
                log.Info($"Starting {settings.DisplayName} ({settings.Name}) in the console");
                bool started;
                try
                {
                    started = service.Start(this);
                }
                catch (Exception ex)
                {
                    log.Error("The service threw on start: " + ex);
                    return TopshelfExitCode.StartServiceFailed;
                }
                if (!started)
                {
                    log.Error("The service did not start");
                    return TopshelfExitCode.StartServiceFailed;
                }
                log.Info("The service is running. Press Control+C to stop.");
                exit.WaitOne();

                log.Info($"Stopping {settings.Name}");
                try
                {
                    if (!service.Stop(this))
                        return TopshelfExitCode.StopServiceFailed;
                }
                catch (Exception ex)
                {
                    log.Error("The service threw on stop: " + ex.Message);
                    return TopshelfExitCode.StopServiceFailed;
                }
                log.Info($"{settings.Name} stopped");
                return exitCode;
            }
            finally
            {
                Console.CancelKeyPress -= onCancel;
                foreach (var s in signals) s.Dispose();
                service.Dispose();
            }
        }

        public void Stop() => exit.Set();

        public void Stop(TopshelfExitCode code)
        {
            exitCode = code;
            exit.Set();
        }

        // SIGTERM and SIGINT under Mono through Mono.Posix (loaded by name: absent on Windows .NET).
        // The signals are polled (UnixSignal.IsSet): a UnixSignal can't be waited on with other WaitHandles.
        List<IDisposable> WatchUnixSignals()
        {
            var signals = new List<IDisposable>();
            try
            {
                var signalType = Type.GetType("Mono.Unix.UnixSignal, Mono.Posix, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756");
                var signumType = Type.GetType("Mono.Unix.Native.Signum, Mono.Posix, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756");
                if (signalType == null || signumType == null)
                    return signals;
                foreach (var name in new[] { "SIGTERM", "SIGINT" })
                    signals.Add((IDisposable)Activator.CreateInstance(signalType, Enum.Parse(signumType, name)));
                var isSet = signalType.GetProperty("IsSet");
                var watched = signals.ToArray();
                var thread = new Thread(() =>
                {
                    try
                    {
                        while (!exit.WaitOne(200))
                        {
                            foreach (var signal in watched)
                            {
                                if ((bool)isSet.GetValue(signal))
                                {
                                    log.Info("Signal received, stopping");
                                    Stop();
                                    return;
                                }
                            }
                        }
                    }
                    catch (Exception) { }
                }) { IsBackground = true, Name = "Topshelf signal watch" };
                thread.Start();
            }
            catch (Exception ex)
            {
                log.Debug("No Unix signal watch: " + ex.Message);
            }
            return signals;
        }
    }
}

namespace Topshelf.Logging
{
    public interface LogWriter
    {
        void Debug(object message);
        void Info(object message);
        void Error(object message);
    }

    /// <summary>Host log: lines to the console (errors to stderr).</summary>
    public static class HostLogger
    {
        public static LogWriter Get<T>() => new ConsoleLogWriter(typeof(T).Name);
        public static LogWriter Get(string name) => new ConsoleLogWriter(name);

        class ConsoleLogWriter : LogWriter
        {
            readonly string name;
            public ConsoleLogWriter(string name) { this.name = name; }
            public void Debug(object message) { if (Environment.GetEnvironmentVariable("TOPSHELF_DEBUG") == "1") Write(Console.Out, "DEBUG", message); }
            public void Info(object message) => Write(Console.Out, "INFO", message);
            public void Error(object message) => Write(Console.Error, "ERROR", message);
            void Write(System.IO.TextWriter w, string level, object message) => w.WriteLine($"{DateTime.Now:s} {level} {name}: {message}");
        }
    }
}
