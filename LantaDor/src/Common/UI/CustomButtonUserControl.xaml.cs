/*
 * WPF button whose text and size are dependency properties, so XAML can bind to them. Its style is
 * chosen by enum from resources in the control's own dictionary. A routed click on the inner
 * button is passed on through the parameterless Click action, which CustomButton forwards to COM.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace LantaDor.Common.UI
{
    /// <summary>
    /// Interaction logic for CustomButtonUserControl.xaml
    /// </summary>
    public partial class CustomButtonUserControl : UserControl, IButton, INotifyPropertyChanged
    {
        public event Action Click;

        /// <summary>
        /// The DefaultValue attributes only inform designers. The dependency properties are
        /// registered without metadata, so their real defaults are null for text and 0 for height
        /// and width.
        /// </summary>
        [Browsable(true)]
        [DefaultValue("")]
        [Category("string")]
        [Description("Text property of the button.")]
        public string ButtonText
        {
            get { return (string)GetValue(ButtonTextProperty); }
            set
            {
                // PropertyChanged fires only when the value is set through this CLR setter.
                // Bindings and direct SetValue calls skip it.
                SetValue(ButtonTextProperty, value);
                OnPropertyChanged();
            }
        }
        public static readonly DependencyProperty ButtonTextProperty = DependencyProperty.Register("ButtonText", typeof(string), typeof(CustomButtonUserControl));

        [Browsable(true)]
        [DefaultValue("")]
        [Category("integer")]
        [Description("Text height of the button.")]
        public int ButtonHeight
        {
            get { return (int)GetValue(ButtonHeightProperty); }
            set
            {
                SetValue(ButtonHeightProperty, value);
                OnPropertyChanged();
            }
        }
        public static readonly DependencyProperty ButtonHeightProperty = DependencyProperty.Register("ButtonHeight", typeof(int), typeof(CustomButtonUserControl));

        [Browsable(true)]
        [DefaultValue("")]
        [Category("integer")]
        [Description("Text Width of the button.")]
        public int ButtonWidth
        {
            get { return (int)GetValue(ButtonWidthProperty); }
            set
            {
                SetValue(ButtonWidthProperty, value);
                OnPropertyChanged();
            }
        }
        public static readonly DependencyProperty ButtonWidthProperty = DependencyProperty.Register("ButtonWidth", typeof(int), typeof(CustomButtonUserControl));

        public enum Button_Style
        {
            Solid = 1,
            Outlined = 2,
            Gradient = 3
        }

        /// <summary>
        /// The property is write-only. The enum selects a resource key, and the style is looked up
        /// in this control's Resources and applied to the CustButton element. If the resource does
        /// not resolve to a Style, the button gets a null Style.
        /// </summary>
        public Button_Style ButtonStyle
        {
            set
            {
                Style style = Resources[_buttonStyles[value]] as Style;
                CustButton.Style = style;
            }
        }
        private static readonly Dictionary<Button_Style, string> _buttonStyles = new Dictionary<Button_Style, string>()
        {
            { Button_Style.Solid, "SolidButtonStyle"},
            { Button_Style.Outlined, "OutlinedButtonStyle"},
            { Button_Style.Gradient, "GradientButtonStyle"}
        };


        public CustomButtonUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Drops the routed sender and arguments and raises Click with no arguments.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Click?.Invoke();
        }
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
