/*
 * Navigation view model with no state: it approves every request to navigate away, reports itself
 * as a reusable target for any navigation, and does nothing when navigated to or from.
 */
using Prism.Mvvm;
using Prism.Regions;
using System;

namespace ModuleA.ViewModels
{
    public class TrustViewModel : BindableBase, IConfirmNavigationRequest, INavigationAware
    {
        public TrustViewModel()
        {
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
    }
}
