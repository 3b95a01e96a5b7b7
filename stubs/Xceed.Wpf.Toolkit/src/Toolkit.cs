// Stand-in for the extended WPF controls library (assembly Xceed.Wpf.Toolkit), written from the uses in
// ModuleA, ModuleB and LorraTia.DBMigration: MessageBox, BusyIndicator, WatermarkPasswordBox,
// Wizard and WizardPage. Compile-only: WPF does not run here.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
[assembly: XmlnsPrefix("http://schemas.xceed.com/wpf/xaml/toolkit", "xctk")]

namespace Xceed.Wpf.Toolkit
{
    /// No window can be shown here: each message goes to Shown (and the trace) and the box counts as
    /// closed at once (MessageBoxResult.None, or OK for an OK-only box).
    public static class MessageBox
    {
        public static event Action<string, string> Shown;

        public static MessageBoxResult Show(string messageText) => Show(messageText, string.Empty, MessageBoxButton.OK);

        public static MessageBoxResult Show(string messageText, string caption) => Show(messageText, caption, MessageBoxButton.OK);

        public static MessageBoxResult Show(string messageText, string caption, MessageBoxButton button)
        {
            System.Diagnostics.Trace.WriteLine("MessageBox: " + caption + " " + messageText);
            Shown?.Invoke(messageText, caption);
            return button == MessageBoxButton.OK ? MessageBoxResult.OK : MessageBoxResult.None;
        }
    }

    /// <summary>
    /// Only stores IsBusy and BusyContent; the toolkit's control also overlays its content while
    /// busy.
    /// </summary>
    public class BusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register("IsBusy", typeof(bool), typeof(BusyIndicator), new PropertyMetadata(false));
        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }

        public static readonly DependencyProperty BusyContentProperty =
            DependencyProperty.Register("BusyContent", typeof(object), typeof(BusyIndicator), new PropertyMetadata(null));
        public object BusyContent { get => GetValue(BusyContentProperty); set => SetValue(BusyContentProperty, value); }
    }

    /// <summary>
    /// Typed input shows as plain Text and never reaches Password, unlike the toolkit, which masks
    /// it and updates Password as the user types; here PasswordChanged fires only when code sets
    /// Password.
    /// </summary>
    public class WatermarkPasswordBox : TextBox
    {
        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.Register("Watermark", typeof(object), typeof(WatermarkPasswordBox), new PropertyMetadata(null));
        public object Watermark { get => GetValue(WatermarkProperty); set => SetValue(WatermarkProperty, value); }

        public static readonly RoutedEvent PasswordChangedEvent =
            EventManager.RegisterRoutedEvent("PasswordChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WatermarkPasswordBox));
        public event RoutedEventHandler PasswordChanged { add => AddHandler(PasswordChangedEvent, value); remove => RemoveHandler(PasswordChangedEvent, value); }

        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.Register("Password", typeof(string), typeof(WatermarkPasswordBox),
                new PropertyMetadata(string.Empty, (d, e) => ((WatermarkPasswordBox)d).RaiseEvent(new RoutedEventArgs(PasswordChangedEvent))));
        public string Password { get => (string)GetValue(PasswordProperty); set => SetValue(PasswordProperty, value); }
    }

    public enum WizardPageType { Exterior, Interior, Blank }

    public class WizardPage : ContentControl
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public WizardPageType PageType { get; set; }
        public bool CanFinish { get; set; }
        public bool CanSelectNextPage { get; set; } = true;
        public bool CanSelectPreviousPage { get; set; } = true;
        public WizardPage NextPage { get; set; }
        public WizardPage PreviousPage { get; set; }

        // Raised when the wizard shows this page (030's progress page starts the migration here).
        public static readonly RoutedEvent EnterEvent =
            EventManager.RegisterRoutedEvent("Enter", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WizardPage));
        public event RoutedEventHandler Enter { add => AddHandler(EnterEvent, value); remove => RemoveHandler(EnterEvent, value); }
    }

    public class Wizard : ItemsControl
    {
        public bool FinishButtonClosesWindow { get; set; }
        /// <summary>
        /// Plain property: setting it shows nothing and raises no Enter, unlike the toolkit's
        /// Wizard.
        /// </summary>
        public WizardPage CurrentPage { get; set; }
    }
}
