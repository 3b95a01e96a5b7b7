/*
 * Shows a web page in a WebView2 form and can hand the page a scripting object. The constructor
 * sizes, centers and stores the settings; the Load handler creates the browser environment,
 * exposes the scripting object under _name, subscribes to its RequestClose, then navigates. A
 * scripting object that raises RequestClose closes the form.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using LantaDor.APXN.Interfaces;

namespace LantaDor.APXN.UI
{
    public partial class WebViewForm : Form
    {
        private readonly string _url;
        private readonly string _name;
        private readonly IScriptingObject _scriptingObject;
        /// <summary>
        /// This flag is static, so it applies to every form; when true, new environments enable
        /// remote debugging on port 9222.
        /// </summary>
        public static bool InTesting = false;
        public WebViewForm(string title, string url, int height, int width, String name = "", IScriptingObject scriptingObject = null)
        {
            InitializeComponent();
            Text = title;
            Height = height;
            Width = width;
            // Centering runs after Height and Width are set, so it uses the final size.
            CenterToScreen();
            _url = url;
            _name = name;
            _scriptingObject = scriptingObject;
        }

        /// <summary>
        /// As an async void event handler, an exception here is not returned to any caller.
        /// </summary>
        private async void WebViewForm_Load(object sender, EventArgs e)
        {
            var environment = await GetEnvironment();

            await WebViewControl.EnsureCoreWebView2Async(environment);

            if (_scriptingObject != null)
            {
                // The object is added and subscribed before Source is set, so the page can call it
                // as soon as it loads.
                WebViewControl.CoreWebView2.AddHostObjectToScript(_name, _scriptingObject);
                _scriptingObject.RequestClose += RequestClose_Handler;
            }

            WebViewControl.Dock = DockStyle.Fill;
            WebViewControl.Source = new Uri(_url);
        }


        private Task<CoreWebView2Environment> GetEnvironment()
        {
            // Every form uses the same fixed user data folder under LocalApplicationData.
            var userDataDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\" + @"ZalsaLix";
            if (InTesting)
            {
                var options = new CoreWebView2EnvironmentOptions(null, null, null, false) {
                    AdditionalBrowserArguments = "--remote-debugging-port=9222"
                };
                return CoreWebView2Environment.CreateAsync(null, userDataDir, options);
            }
            return CoreWebView2Environment.CreateAsync(null, userDataDir, null);
        }
        private void RequestClose_Handler()
        {
            // Close runs on whatever thread raised RequestClose, here the call from page script.
            Close();
        }
    }
}
