using System.Windows;
using System.Windows.Forms.Integration;
using System.Windows.Forms;

namespace ZalsaLix.UI.Common
{
    /// <summary>
    /// Base for Windows Forms controls that show WPF content. AddChildControl docks an ElementHost
    /// that fills the control.
    /// </summary>
    public class COMUserControl : UserControl
    {
        public COMUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each call adds another Fill-docked host, so a subclass normally calls this once with its
        /// single WPF root.
        /// </summary>
        protected virtual void AddChildControl(UIElement child)
        {
            ElementHost host = new ElementHost
            {
                Dock = DockStyle.Fill,
                Child = child
            };

            Controls.Add(host);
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
