/*
 * Opens dialog windows owned by and centred on the main window. ShowInterview creates a modeless
 * window with its own scoped region manager and navigates its DialogRegion to the given URI.
 * ShowInstallationDialog shows an installer window modally with the given data context.
 */
using NavigationApp.Infrastructure.Dialog;
using Prism.Regions;
using System.Windows;

namespace NavigationApp.Infrastructure.Services
{
    public class DialogService : IDialogService
    {
        private IRegionManager _regionManager;

        public DialogService(IRegionManager regionManager)
        {
            _regionManager = regionManager;
        }

        public void ShowInterview(string navigationUri, NavigationParameters parameters)
        {
            var window = new DialogWindow();

            //Create a new region manager by calling CreateRegionManager.
            var scopedRegionManager = _regionManager.CreateRegionManager();
            // Attaching the scoped manager to the window makes regions inside it, such as
            // DialogRegion, register there rather than in the shared manager, so each dialog keeps
            // its own regions.
            RegionManager.SetRegionManager(window, scopedRegionManager);
            if (parameters != null)
            {
                scopedRegionManager.RequestNavigate("DialogRegion", navigationUri, parameters);
            }
            else
            {
                scopedRegionManager.RequestNavigate("DialogRegion", navigationUri);
            }
            window.Owner = Application.Current.MainWindow;

            // The context is dynamic, so documentName is looked up at run time. Null parameters or
            // a null documentName give the title Interview; documentName Lease gives Template -
            // Lease.
            dynamic context = parameters != null ? parameters["WorkItemExecutionItems"] : null;
            window.Title = context == null || context.documentName == null ? "Interview" : "Template - " + context.documentName;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ShowInTaskbar = true;
            window.ShowActivated = true;
            window.Show();
        }

        public void ShowInstallationDialog(object context)
        {
            var window = new InstallerDialog
            {
                DataContext = context,
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Title = "HotDocs Author Installer",
                ShowInTaskbar = true,
                ShowActivated = true
            };
            // ShowDialog blocks until the installer closes, unlike the Show call in ShowInterview.
            window.ShowDialog();
        }
    }
}
