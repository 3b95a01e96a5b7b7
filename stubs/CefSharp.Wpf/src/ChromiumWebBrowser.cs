// Stand-in for the embedded-browser WPF control (assembly CefSharp.Wpf), written from the calls in
// NavigationApp.Main and ModuleA (RunInterviewView). Compile-only: the native browser is
// Windows-only, so the control keeps what it is given (address, HTML, bound objects) and shows nothing.
using System;
using System.Windows.Controls;

namespace CefSharp.Wpf
{
    public class CefSettings : CefSettingsBase { }

    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        public string Address { get; set; }
        public string Html { get; private set; }
        public IDownloadHandler DownloadHandler { get; set; }
        public IJavascriptObjectRepository JavascriptObjectRepository { get; } = new JavascriptObjectRepository();

        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        public void LoadHtml(string html)
        {
            Html = html;
            FrameLoadEnd?.Invoke(this, new FrameLoadEndEventArgs("about:blank", 200));
        }

        public void Reload() { }
        public void CloseDevTools() { }
    }
}
