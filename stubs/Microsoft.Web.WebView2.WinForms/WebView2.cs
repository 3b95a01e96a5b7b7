// Stand-in for Microsoft.Web.WebView2.WinForms.WebView2 (the WebView2 WinForms control). No browser
// runs here: setting Source fetches the page over HTTP and shows its text; the host objects a form
// adds stay reachable through CoreWebView2.HostObjects. Navigated tells a caller (a test or a page
// driver) that a control has loaded a page, so it can answer as the page's script would.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
    public class CoreWebView2CreationProperties
    {
    }

    public class WebView2 : Control, ISupportInitialize
    {
        private readonly TextBox _page = new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Both };
        private Uri _source;

        /// <summary>Raised on the UI thread after a control has loaded its Source.</summary>
        public static event EventHandler Navigated;

        public WebView2()
        {
            Controls.Add(_page);
        }

        public CoreWebView2 CoreWebView2 { get; private set; }
        public CoreWebView2CreationProperties CreationProperties { get; set; }
        public Color DefaultBackgroundColor { get; set; }
        public double ZoomFactor { get; set; } = 1D;

        /// <summary>The text of the page last loaded.</summary>
        public string DocumentText { get; private set; }

        public Uri Source
        {
            get { return _source; }
            set
            {
                _source = value;
                if (CoreWebView2 != null) CoreWebView2.Navigate(value?.ToString());
                Load(value);
            }
        }

        public void BeginInit() { }
        public void EndInit() { }

        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null)
        {
            if (CoreWebView2 == null)
                CoreWebView2 = new CoreWebView2(environment);
            return Task.FromResult(0);
        }

        private void Load(Uri uri)
        {
            if (uri == null) return;
            try
            {
                using (var client = new WebClient())
                    DocumentText = client.DownloadString(uri);
            }
            catch (WebException ex)
            {
                DocumentText = ex.Message;
            }
            _page.Text = DocumentText;
            Navigated?.Invoke(this, EventArgs.Empty);
        }
    }
}
