// Stand-in for the embedded-browser interfaces library (assembly CefSharp), written from the calls in
// NavigationApp.Main and ModuleA. The browser runtime is native and Windows-only: these types
// let the code compile; nothing here renders a page.
using System;
using System.Collections.Generic;

namespace CefSharp
{
    public enum LogSeverity { Default = 0, Verbose = 1, Info = 2, Warning = 3, Error = 4, Fatal = 5, Disable = 99 }

    public interface IBrowserProcessHandler : IDisposable { }

    public interface IBrowser { }

    public interface IWebBrowser
    {
        string Address { get; set; }
        IDownloadHandler DownloadHandler { get; set; }
        IJavascriptObjectRepository JavascriptObjectRepository { get; }
        void LoadHtml(string html);
        void Reload();
        void CloseDevTools();
    }

    public class DownloadItem
    {
        public string Url { get; set; }
        public string SuggestedFileName { get; set; }
        public string FullPath { get; set; }
        public bool IsComplete { get; set; }
        public bool IsCancelled { get; set; }
    }

    public interface IBeforeDownloadCallback : IDisposable
    {
        void Continue(string downloadPath, bool showDialog);
    }

    public interface IDownloadItemCallback : IDisposable
    {
        void Cancel();
    }

    public interface IDownloadHandler
    {
        void OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback);
        void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback);
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
        public FrameLoadEndEventArgs(string url, int httpStatusCode) { Url = url; HttpStatusCode = httpStatusCode; }
        public string Url { get; }
        public int HttpStatusCode { get; }
    }

    public class BindingOptions
    {
        /// <summary>
        /// Here this is a plain options object with no binder. CefSharp's DefaultBinder options
        /// carry a binder that converts values passed from scripts into .NET types.
        /// </summary>
        public static BindingOptions DefaultBinder => new BindingOptions();
        public bool CamelCaseJavascriptNames { get; set; } = true;
    }

    public interface IJavascriptObjectRepository
    {
        void Register(string name, object objectToBind, bool isAsync = false, BindingOptions options = null);
        bool IsBound(string name);
    }

    /// Keeps the objects bound for scripts by name.
    public class JavascriptObjectRepository : IJavascriptObjectRepository
    {
        readonly Dictionary<string, object> objects = new Dictionary<string, object>();
        /// <summary>
        /// isAsync and options are ignored here. In CefSharp, isAsync makes the bound object's
        /// methods return promises to scripts, and options supply the binder and the name
        /// conversion.
        /// </summary>
        public void Register(string name, object objectToBind, bool isAsync = false, BindingOptions options = null)
        {
            if (objects.ContainsKey(name)) throw new ArgumentException("Object already bound with name " + name, nameof(name));
            objects.Add(name, objectToBind);
        }
        public bool IsBound(string name) => objects.ContainsKey(name);
    }

    public class CommandLineArgDictionary : Dictionary<string, string>
    {
        public void Add(string switchName) => Add(switchName, string.Empty);
    }

    public abstract class CefSettingsBase
    {
        public string CachePath { get; set; }
        public LogSeverity LogSeverity { get; set; }
        public int RemoteDebuggingPort { get; set; }
        public CommandLineArgDictionary CefCommandLineArgs { get; } = new CommandLineArgDictionary();
    }

    public static class WebBrowserExtensions
    {
        public static void LoadHtml(this IWebBrowser browser, string html) => browser.LoadHtml(html);
        public static void Reload(this IWebBrowser browser) => browser.Reload();
        public static void CloseDevTools(this IWebBrowser browser) => browser.CloseDevTools();
    }
}
