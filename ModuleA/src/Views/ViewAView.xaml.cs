/*
 * Code-behind for the template tree view, passing UI events to the view model held in its
 * DataContext. On load and on double-click it runs the IInitAware commands. Tree selection is
 * handed to ViewAViewModel.SelectedTemplate, and a right-click first selects the item under the
 * pointer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using NavigationApp.Infrastructure;
using NavigationApp.Infrastructure.Interfaces;

namespace ModuleA.Views
{
    public partial class ViewAView : UserControl, ISupportDataContext
    {
        public ViewAView()
        {
            this.InitializeComponent();
            // Work waits for Loaded so that the DataContext is in place. Loaded can fire again if
            // the view is re-added to the tree, which runs InitializeCommand again.
            this.Loaded += OnLoaded;
        }

        #region Event Handlers
        void OnLoaded(object sender, RoutedEventArgs e)
        {
            IInitAware vm = this.DataContext as IInitAware;

            // With no view model, or one that does not implement IInitAware, loading does nothing.
            if (vm == null) return;

            vm.InitializeCommand?.Execute(null);
        }

        /// <summary>
        /// A tree's selected item can't be bound, so the selected template is handed to the view model here.
        /// </summary>
        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A selected node that is not an ITemplatePackageModel sets SelectedTemplate to null.
            if (this.DataContext is ViewModels.ViewAViewModel vm)
                vm.SelectedTemplate = e.NewValue as Models.ITemplatePackageModel;
        }

        private void ClearSearchButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.SearchTextBox.Text = string.Empty;
        }

        private void TreeView_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // WPF tree views do not select an item on right-click, so the TreeViewItem holding the
            // clicked element is found and selected. A click outside any item leaves the selection
            // unchanged.
            TreeViewItem treeViewItem = VisualUpwardSearch<TreeViewItem>(e.OriginalSource as DependencyObject) as TreeViewItem;
            if (treeViewItem != null)
                treeViewItem.IsSelected = true;

        }

        static DependencyObject VisualUpwardSearch<T>(DependencyObject source)
        {

            // Matches the exact type only, so a subclass of T is skipped. Returns null when the
            // root is reached without a match.
            while (source != null && source.GetType() != typeof(T))
                source = VisualTreeHelper.GetParent(source);

            return source;
        }
        #endregion

        private void TreeView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            IInitAware vm = this.DataContext as IInitAware;

            if (vm == null) return;

            // Runs for a double-click anywhere on the tree and passes no parameter.
            vm.ShowCommand?.Execute(null);
        }

        #region ISupportDataContext Members

        object ISupportDataContext.DataContext
        {
            get { return this.DataContext; }
            set { this.DataContext = value; }
        }

        #endregion
    }
}
