/*
 * Code-behind for the accounting tab control. It only loads its XAML and exposes its data context
 * through ISupportDataContext.
 */
using System.Windows;
using System.Windows.Controls;
using NavigationApp.Infrastructure;


namespace ModuleA.Views
{
    /// <summary>
    /// Interaction logic for AccountingTabControl.xaml
    /// </summary>
    public partial class AccountingTabControl : UserControl, ISupportDataContext
    {
        public AccountingTabControl()
        {
            InitializeComponent();
        }

        #region ISupportDataContext Members

        /// <summary>
        /// Explicit implementation that reads and writes the control's own DataContext.
        /// </summary>
        object ISupportDataContext.DataContext
        {
            get { return this.DataContext; }
            set { this.DataContext = value; }
        }

        #endregion
    }
}
