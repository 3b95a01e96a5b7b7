/*
 * COM-visible ActiveX button that hosts a WPF CustomButtonUserControl. The constructor wires the
 * inner button's Click to this control's MyClick event, which COM clients receive through the
 * ICustomButton source interface. COM callers then pass the caption, style, and size through
 * Initialize.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace LantaDor.Common.UI
{
    [Guid("37be7575-5ec5-4128-a6f2-ce6fea063014")]
    [ProgId("LantaDor.CustomButton")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComSourceInterfaces(typeof(ICustomButton))]
    public partial class CustomButton : COMUserControl
    {
        public delegate void EventHandler();
        public event EventHandler MyClick;
        public CustomButton()
        {
            InitializeComponent();
            _button = new CustomButtonUserControl();
            _button.Click += CustomButton_ClickHandler;
            VisibleChanged += CustomButton_VisibleChanged;
            AddChildControl(_button);
        }

        /// <summary>
        /// Any visibility change ends with the control visible again. The handler is detached
        /// around the assignment so that setting Visible does not re-enter it, and is then
        /// reattached.
        /// </summary>
        private void CustomButton_VisibleChanged(object sender, EventArgs e)
        {
            //FIX: For some reason the visible properly is changing to false
            VisibleChanged -= CustomButton_VisibleChanged;
            this.Visible = true;
            VisibleChanged += CustomButton_VisibleChanged;
        }

        public void Initialize(string caption, int style, int height, int width)
        {
            // The int is cast unchecked, so 1, 2 or 3 select Solid, Outlined or Gradient. Any
            // other value fails at the dictionary lookup inside the ButtonStyle setter.
            _button.ButtonStyle = (CustomButtonUserControl.Button_Style)style;
            _button.ButtonText = caption;
            _button.ButtonHeight = height;
            _button.ButtonWidth = width;
        }

        private void CustomButton_ClickHandler()
        {
            MyClick?.Invoke();
        }

        private CustomButtonUserControl _button;
    }
}
