using System.Windows.Controls;

namespace NavigationApp.Infrastructure
{
    /// <summary>
    /// A tab whose DefaultNavigationPath is sent as the View when NavigationTabControl selects it.
    /// </summary>
    public class NavigationItem : TabItem, INavigationItem
    {
        public string DefaultNavigationPath { get; set; }

        public NavigationItem()
        {
        }
    }
}
