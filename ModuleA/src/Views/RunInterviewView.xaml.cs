using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.IO;
using CefSharp;
using Prism.Regions;
using CefSharp.Wpf;
using NavigationApp.Infrastructure.Interfaces;
using static ModuleA.HotDocs.ManageWorkItem;
using Xceed.Wpf.Toolkit;
using LorraTia.HotDocsAdvance.Library;
using ModuleA.Utilities;
using System.Security.Permissions;

namespace ModuleA.Views
{
    public partial class RunInterviewView : UserControl, IConfirmNavigationRequest, INavigationAware
    {
        IBrowserAware viewModel;

        string newScript;
        #region Fields

        public Utilities.Log log = new Utilities.Log();

        WorkItemExecutionItems workItemExecutionItems;
        Settings _settings;
        #endregion

        public RunInterviewView()
        {
            CefSharp.Cef.EnableHighDPISupport();

            CefSettings settings = new CefSettings();
#if DEBUG
            settings.RemoteDebuggingPort = 64333;
#endif
            settings.CefCommandLineArgs.Add("disable-gpu", "0");
            settings.CefCommandLineArgs.Add("disable-webgl", "0");

            if (!Cef.IsInitialized)
            {
                Cef.Initialize(settings);
            }

            InitializeComponent();

            this.Loaded += OnLoaded;
        }

        void ChromiumWebBrowser_OnFrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {

        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            viewModel = (this.DataContext as IBrowserAware);

            if (viewModel != null)
            {
                viewModel.Settings = _settings;
                viewModel.FinalDocPathAndFileName = workItemExecutionItems.finalDocPathAndFileName;
                viewModel.FileDownloadedAction += new Action(this.OnCloseWindow);
            }

            OnScriptLoaded(newScript);



        }

        void OnCloseWindow()
        {
            ChromiumBrowser.CloseDevTools();

            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.FindParent<Window>(this).Close();
                    Application.Current.MainWindow.Activate();
                }));
        }

        void test1_click(object sender, RoutedEventArgs e)
        {
            ChromiumBrowser.LoadHtml(newScript);
        }

        #region IInit Commands

        void OnScriptLoaded(string readyScript)
        {
            try
            {
                if (workItemExecutionItems.interviewMethod == 1)
                {
                    ChromiumBrowser.LoadHtml(readyScript);
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => ChromiumBrowser.JavascriptObjectRepository.Register("boundAsync", new BoundClass(this, viewModel), isAsync: true, options: null)));
                }
                else if (workItemExecutionItems.interviewMethod == 2)
                {
                    ChromiumBrowser.JavascriptObjectRepository.Register("boundAsync", new BoundClass(this, viewModel), isAsync: true, options: null);
                    ChromiumBrowser.Address = "file:///C:/Abacus_HotDocs/testscriptStaticTest.html";
                }
                else if (workItemExecutionItems.interviewMethod == 3)
                {

                    var tempHtmlPath = Path.Combine(_settings.Dir_TempFiles, "Interviews", workItemExecutionItems.liveTemplatePackageVersionId.ToString(), "InterviewScript.html");
                    var folderPath = Path.GetDirectoryName(tempHtmlPath);
                    Directory.CreateDirectory(folderPath);
                    File.WriteAllText(tempHtmlPath, newScript);
                    log.Write("Interview method 3 write to disk. " + tempHtmlPath + " ");
                    ChromiumBrowser.JavascriptObjectRepository.Register("boundAsync", new BoundClass(this, viewModel), isAsync: true, options: null);
                    ChromiumBrowser.Address = "file:///" + tempHtmlPath;
                }
                else if (workItemExecutionItems.interviewMethod == 4)
                {

                    var tempHtmlPath = Path.Combine(_settings.Dir_TempFiles, "Interviews", workItemExecutionItems.liveTemplatePackageVersionId.ToString(), "InterviewScript.html");
                    var folderPath = Path.GetDirectoryName(tempHtmlPath);
                    Directory.CreateDirectory(folderPath);
                    File.WriteAllText(tempHtmlPath, newScript);

                    ChromiumBrowser.JavascriptObjectRepository.Register("boundAsync", new BoundClass(this, viewModel), isAsync: true, options: null);
                    ChromiumBrowser.Address = "file:///" + tempHtmlPath;
                }
            }
            catch (Exception ex)
            {
                string m = ex.Message + (ex.InnerException?.Message != null ? "  " + ex.InnerException?.Message : "");

                log.Write(m);
                Xceed.Wpf.Toolkit.MessageBox.Show(m);
            }
            
        }

        #endregion

        #region ISupportDownload Members

        public void OnDownload()
        {
            ChromiumBrowser.DownloadHandler = new DownloadHandler();
            ChromiumBrowser.Reload();
        }

        #endregion

        public void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            continuationCallback(true);
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            var parameters = navigationContext.Parameters;

            workItemExecutionItems = parameters["WorkItemExecutionItems"] as WorkItemExecutionItems;
            _settings = parameters["Settings"] as Settings;
            newScript = parameters["Script"] as string;
        }
        public T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            //get parent item
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            //we've reached the end of the tree
            if (parentObject == null)
                return null;

            //check if the parent matches the type we're looking for
            T parent = parentObject as T;
            if (parent != null)
                return parent;
            else
                return FindParent<T>(parentObject);
        }

    }

    public class BoundClass
    {
        RunInterviewView runInterviewView;
        IBrowserAware viewModel;

        public BoundClass(RunInterviewView runInterviewView, IBrowserAware viewModel)
        {
            this.runInterviewView = runInterviewView;
            this.viewModel = viewModel;
        }

        public void showMessage(string msg)
        {
            viewModel.MessageFromJs = msg;
        }

        public void startDownload(string greeting, string coreAssemblySessionId, string newAssemblySessionId, string newWorkItemId,
                                   string newLiveTemplatePackageVersionId)
        {

            JSPassedBrowserVars passedVars = new JSPassedBrowserVars();

            passedVars.greeting = greeting;
            passedVars.coreAssemblySessionId = coreAssemblySessionId;
            passedVars.newAssemblySessionId = newAssemblySessionId;
            passedVars.newWorkItemId = newWorkItemId;
            passedVars.newLiveTemplatePackageVersionId = newLiveTemplatePackageVersionId;

            viewModel.DownloadDocCommand.Execute(passedVars);

        }

    }
}
