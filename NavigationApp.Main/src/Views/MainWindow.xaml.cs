/*
 * Turns tab selection into navigation: the chosen tab item's DefaultNavigationPath becomes the
 * View of a NavigationObject sent through the shared NavigateCommand.
 */
using System.Windows;
using System.Windows.Controls;
using NavigationApp.Infrastructure;

namespace NavigationApp.Main.Views
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		public MainWindow()
		{
			InitializeComponent();
		}
		private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			TabControl tabControl = sender as TabControl;
			int selectedIndex = tabControl.SelectedIndex;
			// Items that do not implement INavigationItem give null and start no navigation.
			INavigationItem item = tabControl.Items[selectedIndex] as INavigationItem;
			if (item != null)
			{
				NavigationObject navigationObject = new NavigationObject()
				{
					View = item.DefaultNavigationPath
				};
				NavigationApp.Infrastructure.Commands.NavigateCommand.Execute(navigationObject);
			}
		}
	}
}
