using System.Windows;

namespace NavigationApp.Infrastructure.Dialog
{
    /// <summary>
    /// Interaction logic for DialogWindow.xaml
    /// </summary>
    public partial class DialogWindow : Window
    {
        /// <summary>
        /// Holds the "DialogRegion" content control that DialogService navigates into.
        /// </summary>
        public DialogWindow()
        {
            this.InitializeComponent();
        }
    }
}
