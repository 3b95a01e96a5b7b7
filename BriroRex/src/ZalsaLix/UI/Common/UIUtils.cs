/*
 * Embeds a WPF element in a Windows Forms UserControl by wrapping it in an ElementHost docked to
 * fill the control's whole area.
 */
using System.Windows;
using System.Windows.Forms.Integration;
using System.Windows.Forms;

namespace ZalsaLix.UI.Common
{
    public static class UIUtils
    {
        public static void AddChildControl(UserControl userControl, UIElement child)
        {
            ElementHost host = new ElementHost
            {
                Dock = DockStyle.Fill,
                Child = child
            };

            userControl.Controls.Add(host);
        }

    }
}
