/*
 * Backs the general ledger view with a fixed Message string and takes part in Prism navigation
 * without ever vetoing it.
 */
using System;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using NavigationApp.Infrastructure;

namespace ModuleA.ViewModels
{
    public class GeneralLedgerViewModel : BindableBase,IConfirmNavigationRequest,INavigationAware
    {
        private string _message;

        public string Message
        {
            get { return _message; }
            set { SetProperty(ref _message, value); }
        }

        public GeneralLedgerViewModel()
        {
            Message = "GeneralLedgerView";
        }

        public void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            // Always lets the navigation go ahead, so leaving this view is never blocked.
            continuationCallback(true);
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true makes Prism reuse this existing instance for every navigation request
            // to the view instead of creating a new one.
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
