using System;
using System.IO;
using CefSharp;

namespace ModuleA.Views
{
    /// <summary>
    /// Lets the interview browser save a download without asking: to the user's temp folder under the
    /// suggested name.
    /// </summary>
    public class DownloadHandler : IDownloadHandler
    {
        public event Action<DownloadItem> OnDownloadUpdatedFired;

        public void OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback)
        {
            if (callback == null) return;
            using (callback)
            {
                callback.Continue(Path.Combine(Path.GetTempPath(), downloadItem.SuggestedFileName ?? "download"), showDialog: false);
            }
        }

        public void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback)
        {
            OnDownloadUpdatedFired?.Invoke(downloadItem);
        }
    }
}
