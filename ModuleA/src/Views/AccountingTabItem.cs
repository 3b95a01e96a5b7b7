/*
 * A navigation item that adds a light coral brush under the BackgroudColor resource key and points
 * at the ModuleAView path.
 */
using NavigationApp.Infrastructure;
using System.Windows.Media;

namespace ModuleA.Views
{
    public class AccountingTabItem : NavigationItem
    {
        public AccountingTabItem()
        {
            this.Resources.Add("BackgroudColor", Brushes.LightCoral);
            this.DefaultNavigationPath = "ModuleAView";
        }
    }
}
