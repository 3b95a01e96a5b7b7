using System.Windows.Input;

namespace NavigationApp.Infrastructure
{
    /// <summary>
    /// A control that names the view it navigates to (NavigationButton, NavigationItem).
    /// </summary>
    public interface INavigationItem
    {
        string DefaultNavigationPath { get; set; }
    }

    /// <summary>
    /// A view whose DataContext DependentViewRegionBehavior shares with the views that depend on it.
    /// </summary>
    public interface ISupportDataContext
    {
        object DataContext { get; set; }
    }

    /// <summary>
    /// The shell's region names (constants: they are used in attribute arguments).
    /// </summary>
    public static class RegionNames
    {
        public const string ContentRegion = "ContentRegion";
        public const string TabRegion = "TabRegion";
    }
}

namespace NavigationApp.Infrastructure.Interfaces
{
    /// <summary>
    /// The log a module writes through.
    /// </summary>
    public interface ILog_IntApp
    {
        void Write(string message);
        void Write(string message, object obj);
    }

    /// <summary>
    /// A view model that its view starts once loaded (InitializeCommand) and that shows the selected item (ShowCommand).
    /// </summary>
    public interface IInitAware
    {
        ICommand InitializeCommand { get; }
        ICommand ShowCommand { get; }
    }
}

namespace NavigationApp.Infrastructure.Services
{
    public interface IDialogService
    {
        void ShowInterview(string navigationUri, Prism.Regions.NavigationParameters parameters);
        void ShowInstallationDialog(object context);
    }

    public interface ISettingService
    {
        bool AddToRegistry(string settingName, string settingValue);
        string GetFromRegistry(string settingName);
        bool AddToRegistrySerialize<T>(string settingName, T settingValue);
        T GetFromRegistryDeserialize<T>(string settingName);
    }

    /// <summary>
    /// The command-line arguments the program was started with (see CommandLineArgs).
    /// </summary>
    public interface IArgumentService
    {
        string AppExe { get; }
        string Module { get; }
        string ArgumentJson { get; }
        string Enviro { get; }
    }

    public class ArgumentService : IArgumentService
    {
        public string AppExe => Interfaces.CommandLineArgs.argAppExe;
        public string Module => Interfaces.CommandLineArgs.argModule;
        public string ArgumentJson => Interfaces.CommandLineArgs.argArgumentJson;
        public string Enviro => Interfaces.CommandLineArgs.argEnviro;
    }
}
