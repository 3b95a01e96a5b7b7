/*
 * User control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace LantaDor.UI.UserControls
{
    public partial class InfoIconUserControl : UserControl
    {
        public InfoIconUserControl()
        {
            InitializeComponent();
        }
    }
}
