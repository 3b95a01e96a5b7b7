// Stand-in for Microsoft.Web.WebView2.Core (WebView2 browser core). The browser runtime can't be had
// on Linux: this keeps the environment settings and the host objects a form adds, so a caller
// (a test or a page driver) can reach them as page script would.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2EnvironmentOptions
    {
        public CoreWebView2EnvironmentOptions() { }

        public CoreWebView2EnvironmentOptions(string additionalBrowserArguments, string language,
            string targetCompatibleBrowserVersion, bool allowSingleSignOnUsingOSPrimaryAccount)
        {
            AdditionalBrowserArguments = additionalBrowserArguments;
        }

        public string AdditionalBrowserArguments { get; set; }
    }

    public class CoreWebView2Environment
    {
        private CoreWebView2Environment(string browserExecutableFolder, string userDataFolder, CoreWebView2EnvironmentOptions options)
        {
            BrowserExecutableFolder = browserExecutableFolder;
            UserDataFolder = userDataFolder;
            Options = options ?? new CoreWebView2EnvironmentOptions();
        }

        public string BrowserExecutableFolder { get; }
        public string UserDataFolder { get; }
        public CoreWebView2EnvironmentOptions Options { get; }

        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder = null,
            string userDataFolder = null, CoreWebView2EnvironmentOptions options = null)
        {
            return Task.FromResult(new CoreWebView2Environment(browserExecutableFolder, userDataFolder, options));
        }
    }

    public class CoreWebView2
    {
        private readonly Dictionary<string, object> _hostObjects = new Dictionary<string, object>();

        public CoreWebView2(CoreWebView2Environment environment)
        {
            Environment = environment;
        }

        public CoreWebView2Environment Environment { get; }

        /// <summary>The objects added for page script, by the name script reaches them under.</summary>
        public IReadOnlyDictionary<string, object> HostObjects => _hostObjects;

        public string Source { get; internal set; }

        public void AddHostObjectToScript(string name, object rawObject)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            _hostObjects[name] = rawObject;
        }

        /// <summary>Calls a host object's method by name, as page script does through
        /// chrome.webview.hostObjects.NAME.METHOD(args).</summary>
        public object InvokeHostObject(string name, string method, params object[] args)
        {
            object target;
            if (!_hostObjects.TryGetValue(name, out target))
                throw new InvalidOperationException("No host object named " + name);
            return target.GetType().InvokeMember(method, System.Reflection.BindingFlags.InvokeMethod, null, target, args);
        }

        public void Navigate(string uri)
        {
            Source = uri;
        }
    }
}
