/*
 * Code-behind for the settings form: it copies the typed password into the view model's
 * RestApiSettingsModel and closes the hosting window on Cancel. The view model comes from
 * DataContext, which the ISupportDataContext property also forwards to.
 */
using Prism.Regions;
using NavigationApp.Infrastructure;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ModuleB.ViewModels;
using Xceed.Wpf.Toolkit;

namespace ModuleB.Views
{
    /// <summary>
    /// Interaction logic for ViewBView.xaml
    /// </summary>
    public partial class ViewBView : UserControl, ISupportDataContext
    {
        ViewBViewModel viewmodel;
        public ViewBView()
        {
            InitializeComponent();
            // Caches whatever DataContext holds after InitializeComponent; any other type would
            // throw on the cast.
            viewmodel = (ViewBViewModel)DataContext;
        }

        private void WatermarkPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            WatermarkPasswordBox watermarkTextBox = sender as WatermarkPasswordBox;
            if (watermarkTextBox != null)
            {
                // Reread on each change so a DataContext assigned after construction is the one
                // used.
                viewmodel = (ViewBViewModel)DataContext;
                viewmodel.RestApiSettingsModel.pwd = watermarkTextBox.Password;
            }
        }

        private void Button_Click_Cancel(object sender, RoutedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(delegate
            {
                Window main = FindParent<Window>(this);           // find the window containing 'this' go from control to window
                main.Close();
            });
        }

        /// <summary>
        /// Walks up the visual tree one parent at a time and returns the nearest ancestor of type
        /// T, or null at the root; Cancel calls Close on that result.
        /// </summary>
        public T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parent = VisualTreeHelper.GetParent(child);

            if (parent == null) return null;

            if (parent is T typedParent) return typedParent;

            return FindParent<T>(parent);
        }

        object ISupportDataContext.DataContext { get => this.DataContext; set => this.DataContext = value; }
    }
}
