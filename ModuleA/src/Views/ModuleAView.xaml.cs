/*
 * Code-behind for ModuleAView, marked with a DependentView attribute that names
 * AccountingTabControl and the tab region. It loads its XAML and exposes its data context through
 * ISupportDataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using NavigationApp.Infrastructure;


namespace ModuleA.Views
{
    [DependentView(typeof(AccountingTabControl),RegionNames.TabRegion)]
    public partial class ModuleAView : UserControl,ISupportDataContext
    {
        public ModuleAView()
        {
            InitializeComponent();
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
