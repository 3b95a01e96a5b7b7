/*
 * A plain region view that accepts all navigation: it always confirms leaving, claims to be the
 * target of any navigation request so Prism reuses it, and does nothing on arrival or departure.
 * The ISupportDataContext property forwards to the element's own DataContext.
 */
using Prism.Regions;
using NavigationApp.Infrastructure;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace ModuleB.Views
{
    /// <summary>
    /// Interaction logic for ModuleBView.xaml
    /// </summary>
    public partial class ModuleBView : UserControl, IConfirmNavigationRequest, INavigationAware, ISupportDataContext
    {
        public ModuleBView()
        {
            InitializeComponent();
        }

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

        }

        object ISupportDataContext.DataContext { get => this.DataContext; set => this.DataContext = value; }

    }
}
