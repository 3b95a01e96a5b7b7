/*
 * Wraps a WPF CustomButtonUserControl in a COM-visible Windows Forms control, so a COM host can
 * set its caption, style and size through Initialize and handle clicks through MyClick. A click
 * travels from the inner control's Click event to CustomButton_ClickHandler, which re-raises it as
 * MyClick. The visibility handler forces the control back to visible whenever its visibility
 * changes.
 */
using ZalsaLix.UI.Common;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BriroRex
{
    public interface IButton
    {
        event Action Click;
    }

    [ProgId("BriroRex.CustomButton")]
    [ComSourceInterfaces(typeof(ICustomButton))]
    [ComVisible(true)]
    [Guid("541afbd1-e947-4eee-8ab4-ca0ade8111b2")]
    public class CustomButton : UserControl
    {
        public delegate void EventHandler();
        /// <summary>
        /// Raised once for each inner button click, and only when something has subscribed.
        /// </summary>
        public event EventHandler MyClick;

        private CustomButtonUserControl _button;

        public CustomButton()
        {
            InitializeComponent();

            _button = new CustomButtonUserControl();
            _button.Click += CustomButton_ClickHandler;
            VisibleChanged += CustomButton_VisibleChanged;

            UIUtils.AddChildControl(this, _button);
        }

        private void CustomButton_VisibleChanged(object sender, EventArgs e)
        {
            // This prevents the button from rendering invisible in some cases.

            VisibleChanged -= CustomButton_VisibleChanged;
            Visible = true;
            VisibleChanged += CustomButton_VisibleChanged;
        }

        public void Initialize(string caption, int style, int height, int width)
        {
            // The style number is cast unchecked, so it must be 1, 2 or 3. Any other number has no
            // entry in _buttonStyles, and the lookup there throws KeyNotFoundException.
            _button.ButtonStyle = (CustomButtonUserControl.Button_Style)style;
            _button.ButtonText = caption;
            _button.ButtonHeight = height;
            _button.ButtonWidth = width;
        }

        private void CustomButton_ClickHandler()
        {
            MyClick?.Invoke();
        }

        #region Component Designer generated code
        private IContainer components;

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
            this.SuspendLayout();
            // 
            // CustomButton
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "CustomButton";
            this.ResumeLayout(false);
        }
        #endregion
    }

}
