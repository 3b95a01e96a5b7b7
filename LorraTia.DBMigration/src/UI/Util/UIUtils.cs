using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Interop;

namespace LorraTia.DBMigration.UI.Util
{
    public static class UIUtils
    {
        /// <summary>
        /// Centres a dialog on the main window of the installer process of that name, or on the
        /// screen when the installer has no window.
        /// </summary>
        public static void CenterOnParent(Window window, string installerName)
        {
            Process installer = string.IsNullOrWhiteSpace(installerName) ? null
                : Process.GetProcessesByName(installerName).FirstOrDefault(p => p.MainWindowHandle != System.IntPtr.Zero);
            if (installer == null)
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                return;
            }
            new WindowInteropHelper(window).Owner = installer.MainWindowHandle;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
    }
}
