/*
 * Code-behind for the general ledger view. It loads its XAML and hands its data context to
 * ISupportDataContext callers.
 */
using System.Windows.Controls;
using System.Windows.Media.Animation;
using NavigationApp.Infrastructure;


namespace ModuleA.Views
{
    /// <summary>
    /// Interaction logic for GeneralLedgerView.xaml
    /// </summary>
    public partial class GeneralLedgerView : UserControl,ISupportDataContext
    {
        public GeneralLedgerView()
        {
            InitializeComponent();
        }

        #region ISupportDataContext Members

        /// <summary>
        /// Forwards straight to the element's DataContext, so a value set here also reaches child
        /// elements through WPF inheritance.
        /// </summary>
        object ISupportDataContext.DataContext
        {
            get { return this.DataContext; }
            set { this.DataContext = value; }
        }

        #endregion
    }
}
