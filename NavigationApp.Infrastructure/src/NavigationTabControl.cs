/*
 * A tab control that requests navigation through the shared NavigateCommand whenever its selection
 * changes. It uses the selected tab's DefaultNavigationPath as the view and its own RegionName as
 * the region. On load it selects the first tab if nothing is selected, which triggers that first
 * navigation. While HasChanges is true, left mouse presses are swallowed so tabs cannot be
 * switched by clicking.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NavigationApp.Infrastructure
{
    public class NavigationTabControl : TabControl
    {
        public static readonly DependencyProperty RegionNameProperty =
           DependencyProperty.Register("RegionName", typeof(string), typeof(NavigationTabControl), null);

        public static readonly DependencyProperty HasChangesProperty =
        DependencyProperty.Register("HasChanges", typeof(bool), typeof(NavigationTabControl), null);

        [Browsable(true)]
        [Category("bool")]
        [Description("HasChanges")]
        [DefaultValue(false)]
        public bool HasChanges
        {
            get { return (bool)GetValue(HasChangesProperty); }
            set { SetValue(HasChangesProperty, value); }
        }

        [Browsable(true)]
        [Category("bool")]
        [Description("Halt changing tabs and navigating.")]
        [DefaultValue(false)]
        public string RegionName
        {
            get { return (string)GetValue(RegionNameProperty); }
            set { SetValue(RegionNameProperty, value); }
        }

        public NavigationTabControl()
        {
            Loaded += new RoutedEventHandler(OnLoaded);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (SelectedIndex == -1)
            {
                SelectedIndex = 0;
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            // A SelectedIndex of -1, or an item that does not implement INavigationItem, skips
            // navigation but still reaches the base handling below.
            INavigationItem item = this.SelectedIndex >= 0 ? this.Items[this.SelectedIndex] as INavigationItem : null;
            if (item != null)
            {
                Commands.NavigateCommand.Execute(
                    new NavigationObject { RegionName = RegionName, View = item.DefaultNavigationPath });
            }

            base.OnSelectionChanged(e);
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Marking the preview handled stops the press from reaching the tab headers. Only
            // mouse input is intercepted here; keyboard selection is not.
            if (HasChanges)
            {
                e.Handled = true;
            }

            base.OnPreviewMouseLeftButtonDown(e);
        }
    }
}
