/*
 * Holds module A's navigation entries and guards changes of the selected entry behind a
 * has-changes flag. While HasChanges is true, attempts to change SelectedIndex are dropped and
 * HaltNavigation is set instead. HasChangesCommand toggles the flag, and HasChangesString mirrors
 * it as text.
 */
using System;
using System.Collections.ObjectModel;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using NavigationApp.Infrastructure;
using System.Windows.Input;

namespace ModuleA.ViewModels
{
    public class ModuleAViewModel : BindableBase,IConfirmNavigationRequest,INavigationAware
    {
        private int _selectedIndex;
        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set 
            {
                // With pending changes the new index is discarded and no change is raised. For
                // example, at index 0 with HasChanges true, setting 2 leaves 0 and sets
                // HaltNavigation to true.
                if (HasChanges == false)
                {
                    _selectedIndex = value;
                    // An accepted selection clears any earlier halt.
                    HaltNavigation = false;
                    RaisePropertyChanged("SelectedIndex");
                }
                else
                    HaltNavigation = true; 
                
            }
        }

        private bool _haltNavigation;
        public bool HaltNavigation
        {
            get { return _haltNavigation; }
            set { _haltNavigation = value; RaisePropertyChanged("HaltNavigation"); }
        }

        private ObservableCollection<NavigationItem> _items;
        public ObservableCollection<NavigationItem> Items
        {
            get { return _items; }
            set { _items = value; RaisePropertyChanged("Items"); }
        }

        private bool _hasChanges;
        public bool HasChanges
        {
            get { return _hasChanges; }
            set { _hasChanges = value; 
                // Keeps the text form in step with every assignment, giving "True" or "False".
                HasChangesString = HasChanges.ToString();
                RaisePropertyChanged("HasChanges"); }
        }

        private string _hasChangesString;

        public string HasChangesString
        {
            get { return _hasChangesString; }
            set { _hasChangesString = value; RaisePropertyChanged("HasChangesString"); }
        }

        public ICommand HasChangesCommand { get; set; }

        public ModuleAViewModel()
        {
            Items = new ObservableCollection<NavigationItem>();
            

            // These four entries take indexes 0 to 3 in Items, in this order.
            Items.Add(new NavigationItem() { Header = "Trust" ,DefaultNavigationPath = "ViewAView"});
            Items.Add(new NavigationItem() { Header = "General Ledger", DefaultNavigationPath = "GeneralLedgerView" });
            Items.Add(new NavigationItem() { Header = "Accounts Receivable", DefaultNavigationPath = "AccountReceivableView" });
            Items.Add(new NavigationItem() { Header = "Reports", DefaultNavigationPath = "ReportsView" });

            HasChangesCommand = new DelegateCommand(OnHasChanges);

            // Set explicitly so that HasChangesString starts as "False" rather than null.
            HasChanges = false;
        }

        private void OnHasChanges()
        {
            // Flips the flag each time the command runs. The command has no can-execute check.
            HasChanges = !HasChanges;
        }
        public void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            // Confirms every request, so the has-changes flag never blocks Prism region navigation
            // away from this view. Only the SelectedIndex setter honours the flag.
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
