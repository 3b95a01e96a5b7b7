/*
 * Hosts the WPF InfoIconUserControl inside a COM-visible Windows Forms control and lets a COM
 * caller set the icon's tooltip text through Initialize. The constructor creates the WPF control
 * and places it in a filling ElementHost, so Initialize can be called at any time after
 * construction.
 */
using ZalsaLix.UI.Common;
using ZalsaLix.UI.UserControls;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BriroRex
{
    [ProgId("BriroRex.InfoIcon")]
    [ComVisible(true)]
    [Guid("d28d26d1-e36a-40ac-9c10-39fcfa0c8813")]
    public class InfoIcon : UserControl, IInfoIcon
    {
        readonly InfoIconUserControl _wpfUserControl;

        public InfoIcon()
        {
            InitializeComponent();

            _wpfUserControl = new InfoIconUserControl();
            UIUtils.AddChildControl(this, _wpfUserControl);
        }

        public void Initialize(string information)
        {
            // Each call replaces the previous tooltip with the given string as it is.
            _wpfUserControl.Icon.ToolTip = information;
        }

        #region Component Designer generated code
        private System.ComponentModel.IContainer components;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
        #endregion
    }
}
