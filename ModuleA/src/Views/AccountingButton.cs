/*
 * A navigation button labelled Accounting whose path is taken from the ModuleAView type name, so
 * the path follows renames.
 */
using NavigationApp.Infrastructure;

namespace ModuleA.Views
{
    public class AccountingButton : NavigationButton
    {
        public AccountingButton()
        {
            this.Content = "Accounting";
            this.DefaultNavigationPath = typeof(ModuleAView).Name;
        }

    }
}
