/*
 * A button that runs the shared NavigateCommand with its TargetRegionName and ViewName when
 * clicked. It marks itself Active when its SelectedItem equals its ViewName. Setting SelectedItem
 * runs a callback that keeps Active in step; the other properties are plain dependency properties
 * for XAML binding and styling.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace NavigationApp.Infrastructure
{
    public class NavigationButton : System.Windows.Controls.Button, INavigationItem
    {
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(string), typeof(NavigationButton), new PropertyMetadata(new PropertyChangedCallback(SelectedItemChanged)));

        /// <summary>
        /// Runs only when SelectedItem actually changes. The comparison is ordinal and
        /// case-sensitive, so SelectedItem Home with ViewName home leaves Active false. A null
        /// SelectedItem matches a button whose ViewName is also null.
        /// </summary>
        private static void SelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var Button = d as NavigationButton;
            if ((string)e.NewValue == Button.ViewName)
            {
                Button.Active = true;
            }
            else
            {
                Button.Active = false;
            }
        }

        [Browsable(true)]
        [Category("string")]
        [Description("The selected module or tab")]
        [DefaultValue("")]
        public string SelectedItem
        {
            get { return (string)GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public static readonly DependencyProperty TargetRegionNameProperty =
            DependencyProperty.Register("TargetRegionName", typeof(string), typeof(NavigationButton));

        [Browsable(true)]
        [Category("string")]
        [Description("Name of the taget region")]
        [DefaultValue("")]
        public string TargetRegionName
        {
            get { return (string)GetValue(TargetRegionNameProperty); }
            set { SetValue(TargetRegionNameProperty, value); }
        }

        public static readonly DependencyProperty ViewNameProperty =
            DependencyProperty.Register("ViewName", typeof(string), typeof(NavigationButton));

        [Browsable(true)]
        [Category("string")]
        [Description("Name of the view to be injected")]
        [DefaultValue("")]
        public string ViewName
        {
            get { return (string)GetValue(ViewNameProperty); }
            set { SetValue(ViewNameProperty, value); }
        }

        public static readonly DependencyProperty ItemNameProperty =
           DependencyProperty.Register("ItemName", typeof(string), typeof(NavigationButton));

        [Browsable(true)]
        [Category("string")]
        [Description("The name of the module or tab")]
        [DefaultValue("")]
        public string ItemName
        {
            get { return (string)GetValue(ItemNameProperty); }
            set { SetValue(ItemNameProperty, value); }
        }

        /// <summary>
        /// Inside this class Active is only written, by SelectedItemChanged, and never read.
        /// </summary>
        public static readonly DependencyProperty ActiveProperty =
           DependencyProperty.Register("Active", typeof(bool), typeof(NavigationButton));

        [Browsable(true)]
        [Category("bool")]
        [Description("The selected item name or tab")]
        [DefaultValue(false)]
        public bool Active
        {
            get { return (bool)GetValue(ActiveProperty); }
            set { SetValue(ActiveProperty, value); }
        }

        /// <summary>
        /// Plain CLR property from INavigationItem. This class never reads it, because a click
        /// navigates by ViewName instead.
        /// </summary>
        public string DefaultNavigationPath { get; set; }

        public NavigationButton()
        {
        }

        /// <summary>
        /// The composite command runs before base.OnClick, so navigation is requested before Click
        /// handlers and any bound Command run.
        /// </summary>
        protected override void OnClick()
        {
            // The object carries names only; the handlers registered with the composite command
            // decide how to navigate.
            Commands.NavigateCommand.Execute(new NavigationObject { RegionName = TargetRegionName, View = ViewName });
            base.OnClick();
        }
    }
}
