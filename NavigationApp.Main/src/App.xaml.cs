using System.IO;
using System.Windows;
using ModuleA;
using NavigationApp.Infrastructure.Interfaces;
using NavigationApp.Infrastructure.Services;
using NavigationApp.Main.Views;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;
using Prism.Regions;
using NavigationApp.Infrastructure;
using CefSharp;
using CefSharp.Wpf;
using ModuleB;
using ModuleA.ZalsaLix;
using ModuleA.HotDocs;

namespace NavigationApp.Main
{
	public partial class App
	{
		public App()
		{
			// CEF is set up here, before any window is built, so that browser controls created
			// later by the modules find it already running.
			CEF();
			// Building this object fills CommandLineArgs, which ConfigureModuleCatalog reads
			// later, so it has to stay in the constructor ahead of module loading.
			CommandLineArgsInit argsInit = new CommandLineArgsInit();
			// The modules log through log4net, configured in App.config.
			log4net.Config.XmlConfigurator.Configure();
		}

		private void Application_Exit(object sender, ExitEventArgs e)
		{
			// The embedded browser is shut down before the practice-management connection is
			// closed.
			Cef.Shutdown();
			CloseALConnx.CloseAL();
		}
		protected override Window CreateShell()
		{
			return Container.Resolve<MainWindow>();
		}

		protected override void RegisterTypes(IContainerRegistry containerRegistry)
		{
			containerRegistry.Register<IDialogService, DialogService>();
			containerRegistry.Register<IManageFavorite, ManageFavorite>();
			containerRegistry.Register<ISettingService, SettingService>();
			containerRegistry.Register<IArgumentService, ArgumentService>();
			// This is the only singleton registration, so every resolve of IStdComm gets the same
			// wrapper instance.
			containerRegistry.RegisterSingleton<IStdComm, StdCommWrapper>();
		}

		protected override void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
		{
			// The comparison ignores case, so "HotDocs" also loads ModuleA. Any unknown value
			// falls through to ModuleA as well.
			if (CommandLineArgs.argModule.ToLower() == "hotdocs")
			{
				moduleCatalog.AddModule<ModuleAModule>(InitializationMode.WhenAvailable);
			}
			else if (CommandLineArgs.argModule.ToLower() == "provisionrest")
			{
				moduleCatalog.AddModule<ModuleBModule>(InitializationMode.WhenAvailable);
			}
			else
			{
				moduleCatalog.AddModule<ModuleAModule>(InitializationMode.WhenAvailable);
			}
		}
		protected override void ConfigureDefaultRegionBehaviors(IRegionBehaviorFactory regionBehaviors)
		{
			regionBehaviors.AddIfMissing("DependentViewRegionBehavior", typeof(DependentViewRegionBehavior));
			// The custom behavior is added first and then the Prism defaults; AddIfMissing keeps
			// an existing registration under that key.
			base.ConfigureDefaultRegionBehaviors(regionBehaviors);
		}



		public void CEF()
		{
			var settings = new CefSettings()
			{
				//By default CefSharp will use an in-memory cache, you need to specify a Cache Folder to persist data
				CachePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "CefSharp\\Cache")
			};
			// Enable WebRTC
			settings.CefCommandLineArgs.Add("enable-media-stream");
			settings.CefCommandLineArgs.Add("use-fake-ui-for-media-stream");
			//For screen sharing add (see https://bitbucket.org/chromiumembedded/cef/issues/2582/allow-run-time-enabling-disabling-of-media)
			settings.CefCommandLineArgs.Add("enable-usermedia-screen-capturing");
			settings.LogSeverity = LogSeverity.Disable;
			// Cef.Initialize may only run once per process, so a second call is skipped.
			if (!Cef.IsInitialized)
			{
				Cef.Initialize(settings, performDependencyCheck: true, browserProcessHandler: null);
			}
		}
	}
}
