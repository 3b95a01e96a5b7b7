/*
 * Supplies the navigation entries for the module's tabs: each NavigationItem pairs a header with
 * the view name used as its default navigation target. The list is built once in the constructor;
 * assigning a new collection to Items raises a change notification, while adding to it relies on
 * ObservableCollection's own events.
 */
using NavigationApp.Infrastructure;
using Prism.Mvvm;
using System.Collections.ObjectModel;

namespace ModuleB.ViewModels
{
    public class ModuleBViewModel : BindableBase
    {
        private ObservableCollection<NavigationItem> _items;
        public ObservableCollection<NavigationItem> Items
        {
            get { return _items; }
            set
            {
                _items = value;
                RaisePropertyChanged("Items");
            }
        }
        public ModuleBViewModel()
        {
            Items = new ObservableCollection<NavigationItem>();

            Items.Add(new NavigationItem { Header = "Matters", DefaultNavigationPath = "ViewBView" });
            Items.Add(new NavigationItem { Header = "Time", DefaultNavigationPath = "TimeView" });
            Items.Add(new NavigationItem { Header = "Expenses", DefaultNavigationPath = "ExpensesView" });
            Items.Add(new NavigationItem { Header = "Adjustments", DefaultNavigationPath = "AdjustmentsView" });
            Items.Add(new NavigationItem { Header = "Payments", DefaultNavigationPath = "PaymentsView" });
        }
    }
}
