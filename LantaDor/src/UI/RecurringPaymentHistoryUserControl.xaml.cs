/*
 * User control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace LantaDor.UI
{
    public partial class RecurringPaymentHistoryUserControl : UserControl
    {
        public RecurringPaymentHistoryUserControl()
        {
            InitializeComponent();
        }
    }
}
