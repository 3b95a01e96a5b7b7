/*
 * Code-behind for the WPF info icon; the constructor only loads its markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZalsaLix.UI.UserControls
{
    /// <summary>
    /// Interaction logic for InfoIconUserControl.xaml
    /// </summary>
    public partial class InfoIconUserControl : UserControl
    {
        public InfoIconUserControl()
        {
            InitializeComponent();
        }
    }
}
