/*
 * A WPF button whose text, height and width are dependency properties and whose look is chosen
 * from three named style resources. Each property setter stores its value and then raises
 * PropertyChanged with the property's name, so both kinds of binding see the change. A click is
 * forwarded as the parameterless Click event, which CustomButton re-raises as MyClick.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BriroRex
{
    /// <summary>
    /// Interaction logic for CustomButtonUserControl.xaml
    /// </summary>
    /// 
    public partial class CustomButtonUserControl : System.Windows.Controls.UserControl, INotifyPropertyChanged, IButton
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event Action Click;
        /// <summary>
        /// The members are numbered 1 to 3, the integers that CustomButton.Initialize accepts. Its
        /// unchecked cast turns any other number into a value that has no entry in _buttonStyles.
        /// </summary>
        public enum Button_Style { Solid = 1, Outlined = 2, Gradient = 3 }

        public static readonly DependencyProperty ButtonTextProperty =
            DependencyProperty.Register("ButtonText", typeof(string), typeof(CustomButtonUserControl));
        public static readonly DependencyProperty ButtonHeightProperty =
            DependencyProperty.Register("ButtonHeight", typeof(int), typeof(CustomButtonUserControl));
        public static readonly DependencyProperty ButtonWidthProperty =
            DependencyProperty.Register("ButtonWidth", typeof(int), typeof(CustomButtonUserControl));

        [Browsable(true)]
        [Category("string")]
        [Description("Text property of the button.")]
        [DefaultValue("")]
        public string ButtonText
        {
            get => (string)GetValue(ButtonTextProperty);
            set
            {
                SetValue(ButtonTextProperty, value);
                OnPropertyChanged("ButtonText");
            }
        }

        [Browsable(true)]
        [Category("integer")]
        [Description("Text height of the button.")]
        [DefaultValue("")]
        public int ButtonHeight
        {
            get => (int)GetValue(ButtonHeightProperty);
            set
            {
                SetValue(ButtonHeightProperty, value);
                OnPropertyChanged("ButtonHeight");
            }
        }

        [Browsable(true)]
        [Category("integer")]
        [Description("Text Width of the button.")]
        [DefaultValue("")]
        public int ButtonWidth
        {
            get => (int)GetValue(ButtonWidthProperty);
            set
            {
                SetValue(ButtonWidthProperty, value);
                OnPropertyChanged("ButtonWidth");
            }
        }

        /// <summary>
        /// This property is write-only: the chosen style is applied but not stored, so it cannot be
        /// read back.
        /// </summary>
        public Button_Style ButtonStyle
        {
            set
            {
                // Maps the enum to a resource key; for example, Outlined gives
                // "OutlinedButtonStyle". If the lookup yields nothing or an object that is not a
                // Style, the as cast gives null and CustButton gets a null Style.
                var style = Resources[_buttonStyles[value]] as Style;
                CustButton.Style = style;
            }
        }

        public CustomButtonUserControl()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Click?.Invoke();
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// A static table from style to resource key whose three entries cover every Button_Style
        /// member.
        /// </summary>
        private static readonly Dictionary<Button_Style, string> _buttonStyles = new Dictionary<Button_Style, string>
        {
            { Button_Style.Solid, "SolidButtonStyle" },
            { Button_Style.Outlined, "OutlinedButtonStyle" },
            { Button_Style.Gradient, "GradientButtonStyle" }
        };
    }
}
