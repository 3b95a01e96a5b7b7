/*
 * Backs the main window with a title, two bound strings and a navigation command that sends
 * requests to the Prism region manager. The constructor registers its command with the shared
 * NavigateCommand, which MainWindow executes when a tab is selected. Navigate then checks the
 * NavigationObject, records module views in SelectedModule and asks the region manager to
 * navigate. The navigation interface members do nothing.
 */
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Linq;
using Prism.Events;
using NavigationApp.Infrastructure;
using Prism.Regions;
using System.Windows;
using log4net;
using System.Reflection;


namespace NavigationApp.Main.ViewModels
{
   public class MainWindowViewModel : BindableBase, IConfirmNavigationRequest
	{
		public DelegateCommand<object> NavigateCommand { get; set; }
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private IRegionManager _regionManager;



		#region Properties

		private string _title = "HotDocs Forms";
		public string Title
		{
			get { return _title; }
			set { SetProperty(ref _title, value); }
		}

		private string _accounting;
		public string Accounting
		{
			get { return _accounting; }

			set
			{
				_accounting = value;
				RaisePropertyChanged("Accounting");
			}
		}

		private string _selectedModule;
		public string SelectedModule
		{
			get { return _selectedModule; }
			set
			{
				_selectedModule = value;
				RaisePropertyChanged("SelectedModule");
			}
		}

		#endregion
		public MainWindowViewModel(IRegionManager regionManager, IEventAggregator eventAggregator)
		{
			_regionManager = regionManager;
			NavigateCommand = new DelegateCommand<object>(Navigate);
			// Registering here lets code elsewhere, such as MainWindow, reach Navigate without
			// holding a reference to this view model.
			NavigationApp.Infrastructure.Commands.NavigateCommand.RegisterCommand(NavigateCommand);
			Accounting = "Accounting";

		
		}





		//################HELPER METHODS (EVENT HANDLING)################

		#region Helper Methods

		private void Navigate(object obj)
		{
			NavigationObject navigationObject = obj as NavigationObject;
			// RequestNavigate needs both names, so a blank view or region name drops the request.
			if (string.IsNullOrWhiteSpace(navigationObject.View) || string.IsNullOrWhiteSpace(navigationObject.RegionName))
				return;
			#region HotDocs New Interview Module
			// ToUpper makes the match case-insensitive: a view named "moduleAView" sets
			// SelectedModule, while "Settings" leaves it unchanged.
			if (navigationObject.View.ToUpper().Contains("MODULE"))
			{
                SelectedModule = navigationObject.View;
            }
            #endregion
            _regionManager.RequestNavigate(navigationObject.RegionName, navigationObject.View, NavigationCallBack);

		}
		private void NavigationCallBack(NavigationResult navigationResult)
		{

		}
		#endregion

		#region IConfirmNavigationRequest interface implementation
		public void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
		{
		}

		public void OnNavigatedTo(NavigationContext navigationContext)
		{
		}

		/// <summary>
		/// Returning false tells Prism not to reuse this instance for a navigation request.
		/// </summary>
		public bool IsNavigationTarget(NavigationContext navigationContext)
		{
			return false;
		}

		public void OnNavigatedFrom(NavigationContext navigationContext)
		{
		}
		#endregion


	}
}
