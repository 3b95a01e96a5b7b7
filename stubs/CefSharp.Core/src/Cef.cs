// Stand-in for the embedded-browser runtime entry (assembly CefSharp.Core), written from the calls in
// NavigationApp.Main and ModuleA. The native browser runtime is Windows-only and not here:
// Initialize only records the settings and that the runtime counts as started.
namespace CefSharp
{
    public static class Cef
    {
        public static bool IsInitialized { get; private set; }
        public static CefSettingsBase Settings { get; private set; }

        public static bool Initialize(CefSettingsBase settings) => Initialize(settings, true, null);

        public static bool Initialize(CefSettingsBase settings, bool performDependencyCheck, IBrowserProcessHandler browserProcessHandler)
        {
            if (IsInitialized) throw new System.InvalidOperationException("Cef can only be initialized once per process.");
            Settings = settings;
            IsInitialized = true;
            return true;
        }

        public static void Shutdown()
        {
            IsInitialized = false;
        }

        public static void EnableHighDPISupport() { }
    }
}
