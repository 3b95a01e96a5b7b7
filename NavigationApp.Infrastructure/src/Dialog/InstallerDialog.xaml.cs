/*
 * Code-behind for a dialog window whose two buttons both close it.
 */
using System.Windows;

namespace NavigationApp.Infrastructure.Dialog
{
    /// <summary>
    /// Interaction logic for InstallerDialog.xaml
    /// </summary>
    public partial class InstallerDialog : Window
    {
        public InstallerDialog()
        {
            this.InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Button_Click_Cancel(object sender, RoutedEventArgs e)
        {
            // Cancel writes Canceled into the dialogCanceled text element before closing, which is
            // all that sets it apart.
            dialogCanceled.Text = "Canceled";
            this.Close();
        }
    }
}
