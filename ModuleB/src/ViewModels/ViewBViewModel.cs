/*
 * Backs the Remote API settings form. The constructor reads the command-line arguments, sets up
 * logging and module settings, loads the saved settings, the login lockout state, the ethical wall
 * flag and the query restriction lists, and sizes the window to fit. The Done command copies the
 * chosen query ids into the settings, validates and saves them, then calls ResetUVM with the
 * company id; the UnLock command clears failed login attempts. uvm, built early in the
 * constructor, is passed to every later manager call, and RestApiSettingsModel is the one object
 * both commands read and update.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Prism.Commands;
using System.Windows;
using Prism.Mvvm;
using Prism.Regions;
using ModuleB.Models;
using ModuleB.Views;
using ModuleB.ZalsaLix;
using Prism.Events;
using Microsoft.Win32;
using LorraTia.Domain.Setting.Model;
using LorraTia.Domain.Setting.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.QueryRestriction.Model;
using LorraTia.Domain.QueryRestriction.Service;
using Newtonsoft.Json;
using log4net;
using NavigationApp.Infrastructure.Interfaces;
using ModuleB.Utilities;
using Xceed.Wpf.Toolkit;
using System.Windows.Media.Imaging;
using LorraTia.Common;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;


namespace ModuleB.ViewModels
{
    public class ViewBViewModel : BindableBase, IConfirmNavigationRequest, INavigationAware
    {
        private ManageUVM manageUVM = new ManageUVM();
        public UserViewModel uvm = new UserViewModel();
        private ManageRestApiSettings manageRestApiSettings = new ManageRestApiSettings();
        private ManageQueryRestriction manageQueryRestriction = new ManageQueryRestriction();
        public Log log = new Log();

        private IRestApiSettingsModel _restApiSettingsModel;
        public ObservableCollection<ILawQueryModel> lawQueryModelMatters { get; set; }
        public ObservableCollection<ILawQueryModel> lawQueryModelNames { get; set; }
        public ObservableCollection<ILawQueryModel> lawQueryModelEvents { get; set; }
        ILawQueryModel _lawQueryModelMatters_Selected { get; set; }
        /// <summary>
        /// Unlike the Names and Events selections, which are plain auto-properties, the Matters
        /// selection raises change notification when set to a different value.
        /// </summary>
        public ILawQueryModel lawQueryModelMatters_Selected
        {
            get => _lawQueryModelMatters_Selected;
            set
            {
                if (_lawQueryModelMatters_Selected != value)
                {
                    _lawQueryModelMatters_Selected = value;
                    RaisePropertyChanged("lawQueryModelMatters_Selected");
                }
            }
        }
        public ILawQueryModel lawQueryModelNames_Selected { get; set; }
        public ILawQueryModel lawQueryModelEvents_Selected { get; set; }
        public IModuleBArguments moduleBArguments { get; set; }

        /// <summary>
        /// Kept from start-up so OnLoadExecute_Done can validate the selected ids against the full
        /// restriction list.
        /// </summary>
        List<QueryRestrictionModel> lawQueryList;
        public string _pwd_Plain;
        /// <summary>
        /// Display text for the password field, set in the constructor to a mask or a prompt; the
        /// password itself goes into RestApiSettingsModel.pwd, written by the view.
        /// </summary>
        public string pwd_Plain
        {
            get => _pwd_Plain;
            set { if (_pwd_Plain != value) { _pwd_Plain = value; RaisePropertyChanged("pwd_Plain"); } }
        }

        public string _pwd_LockedText;
        public string pwd_LockedText
        {
            get => _pwd_LockedText;
            set { if (_pwd_LockedText != value) { _pwd_LockedText = value; RaisePropertyChanged("pwd_LockedText"); } }
        }

        public bool _pwd_IsLocked;
        /// <summary>
        /// True when five or more failed logins are recorded; UnLock sets it back to false.
        /// </summary>
        public bool pwd_IsLocked
        {
            get => _pwd_IsLocked;
            set { if (_pwd_IsLocked != value) { _pwd_IsLocked = value; RaisePropertyChanged("pwd_IsLocked"); } }
        }

        public bool? _ew_IsEnabled;
        /// <summary>
        /// Nullable to match the ethical wall setting, though the constructor maps null to false.
        /// </summary>
        public bool? ew_IsEnabled
        {
            get => _ew_IsEnabled;
            set { if (_ew_IsEnabled != value) { _ew_IsEnabled = value; RaisePropertyChanged("ew_IsEnabled"); } }
        }

        /// <summary>
        /// The setter raises change notification on every set, even for the same object, so
        /// bindings refresh after UnLock replaces the model.
        /// </summary>
        public IRestApiSettingsModel RestApiSettingsModel
        {
            get { return _restApiSettingsModel; }
            set { _restApiSettingsModel = value; RaisePropertyChanged("RestApiSettingsModel"); }
        }

        public ViewBViewModel()
        {

            try
            {
                // The collections are created before anything that can throw, so bindings find
                // empty lists even if start-up fails.
                lawQueryModelMatters = new ObservableCollection<ILawQueryModel>();
                lawQueryModelNames = new ObservableCollection<ILawQueryModel>();
                lawQueryModelEvents = new ObservableCollection<ILawQueryModel>();

                pwd_LockedText = "";

                // formBaseHeight is already 750 here because field initializers run before the
                // constructor body; the lock and ethical wall extras are added below.
                formHeight = formBaseHeight;

                // Every later step that reads moduleBArguments depends on this deserialization
                // succeeding.
                moduleBArguments = JsonConvert.DeserializeObject<IModuleBArguments>(CommandLineArgs.argArgumentJson);


                // Redirected before the first writes so the start-up entries land in
                // RemoteAPI_Prov.log in the passed log directory.
                Log.Initialize(moduleBArguments.logpath, "RemoteAPI_Prov.log");

                ConvertToHex.HexToStr(moduleBArguments.prefix);

                log.Write($"Get passed in arguments, put them in args class for module to use. ");
                log.Write($"Args: " + CommandLineArgs.argArgumentJson);

                log.Write($"RemoteAPI Migration Logging Started. ");
                log.Write($"RemoteAPI Intialization Started. ");
                log.Write($"Loading Settings. ");

                ModuleBSettings.LoadModuleBSettings();

                log.Write($"Set Window Title Bar:  Name and Icon ");

                Application.Current.MainWindow.Title = "Remote API Provisioning";
                string iconName = "LorraTia_icon.png";
                Application.Current.MainWindow.Icon = BitmapFrame.Create(new Uri("pack://application:,,,/Images/" + iconName));

                log.Write($"Create a User View Model.");

                // uvm is passed to every later manager call, so it is built before any settings
                // are read.
                uvm = manageUVM.CreateUVM(moduleBArguments);

                log.Write($"Get Model to be used by the Form.");
                RestApiSettingsModel = manageRestApiSettings.GetSettings(uvm);
                // A saved password of two or more characters shows the mask; null or a
                // one-character value shows the prompt, e.g. "a" gives the prompt.
                if (RestApiSettingsModel.pwd != null && RestApiSettingsModel.pwd.Length > 1)
                {
                    pwd_Plain = "●●●●●";
                }
                else
                {
                    pwd_Plain = "Enter your password for Remote API";
                }

                // Five or more failed attempts lock the login and add 50 to the height, e.g. 5
                // attempts give 750 + 50 = 800.
                if (RestApiSettingsModel.loginAttemptCount >= 5)
                {
                    pwd_LockedText = $"{RestApiSettingsModel?.loginAttemptCount} login attempts failed.";
                    pwd_IsLocked = true;
                    formHeight += formLockHeight;
                }
                else
                {
                    pwd_LockedText = $"{RestApiSettingsModel?.loginAttemptCount} login attempts failed.";
                    pwd_IsLocked = false;
                }

                log.Write($"Get Ethical Wall Settings.");
                EthicalWallModel ew = ((IManageEthicalWall)new ManageEthicalWall()).GetSettingsForEthicalWall(uvm);
                // A null enabled value counts as disabled; when enabled, 100 more is added, so a
                // locked form with the ethical wall reaches 900.
                ew_IsEnabled = (ew.enabled == null) ? false : ew.enabled;
                if (ew_IsEnabled == true)
                {
                    formHeight += formEWHeight;
                }

                log.Write($"Resize Window.");
                // The resize runs through the UI dispatcher; width is fixed at 520 and height is
                // the sum built above.
                Application.Current.Dispatcher.Invoke(delegate
                {
                    Application.Current.MainWindow.Width = 520;
                    Application.Current.MainWindow.Height = formHeight;
                });

                log.Write($"Get drop down data from lawquery and load combos.");
               
                lawQueryList = manageQueryRestriction.GetQueryRestrictions(uvm);

                // Fills the events, matters and names collections in place from the one
                // restriction list.
                ManageLawQuery.PopLawQueryListsByDomain(lawQueryList, lawQueryModelEvents, lawQueryModelMatters, lawQueryModelNames);

                // Each selection is looked up from the saved settings for its domain, within the
                // collection just filled.
                lawQueryModelEvents_Selected = ManageLawQuery.GetSelectedAndSavedLawQuery(ManageLawQuery.LQDomains.EVENTS, lawQueryModelEvents, RestApiSettingsModel);
                lawQueryModelMatters_Selected = ManageLawQuery.GetSelectedAndSavedLawQuery(ManageLawQuery.LQDomains.MATTERS, lawQueryModelMatters, RestApiSettingsModel);
                lawQueryModelNames_Selected = ManageLawQuery.GetSelectedAndSavedLawQuery(ManageLawQuery.LQDomains.NAMES, lawQueryModelNames, RestApiSettingsModel);

                // The commands are created last, so if any earlier step throws they stay null.
                LoadCommand_Done = new DelegateCommand(OnLoadExecute_Done);
                LoadCommand_UnLock = new DelegateCommand(OnLoadExecute_UnLock);

                log.Write($"RemoteAPI Intialization Completed. ");

            }
            catch (Exception e)
            {
                // The inner exception message is appended with no separator, then the text is
                // logged and shown.
                string msg = "Error initializing. " + e.Message + (e.InnerException == null ? "" : e.InnerException.Message);
                log.Write($"RemoteAPI Intialization Error. " + msg);
                MessageBox.Show(msg);
            }
        }

        /// <summary>
        /// Raises change notification for all three selections, so bindings also learn of new
        /// Events and Names values, whose properties don't raise it themselves.
        /// </summary>
        private void RefreshSelectedItems()
        {
            RaisePropertyChanged("lawQueryModelEvents_Selected");
            RaisePropertyChanged("lawQueryModelMatters_Selected");
            RaisePropertyChanged("lawQueryModelNames_Selected");
        }

        /// <summary>
        /// IsBusy and BusyMsg notify on every set; OnLoadExecute_Done sets them around the awaited
        /// ResetUVM call.
        /// </summary>
        public bool IsBusy { get => _isBusy; set { _isBusy = value; RaisePropertyChanged("IsBusy"); } }
        private bool _isBusy;

        public string BusyMsg { get => _busyMsg; set { _busyMsg = value; RaisePropertyChanged("BusyMsg"); } }
        private string _busyMsg;

        private int formHeight;
        /// <summary>
        /// Window heights in device-independent units: the base, plus extra for the locked state
        /// and for the ethical wall.
        /// </summary>
        private int formBaseHeight = 750;
        private int formLockHeight = 50;
        private int formEWHeight = 100;

        public DelegateCommand LoadCommand_Done { get; set; }
        /// <summary>
        /// Being async void, any exception has to be caught inside; the catch also clears IsBusy so
        /// a failed reset doesn't leave the form busy.
        /// </summary>
        private async void OnLoadExecute_Done()
        {
            try
            {
                // A missing selection stores a null id, which ValidateSettings then receives.
                RestApiSettingsModel.lq_events = lawQueryModelEvents_Selected?.id;
                RestApiSettingsModel.lq_matters = lawQueryModelMatters_Selected?.id;
                RestApiSettingsModel.lq_names = lawQueryModelNames_Selected?.id;

                //Validate Params, popup messages if invalid
                IValidationResponse response = manageRestApiSettings.ValidateSettings(uvm, RestApiSettingsModel, lawQueryList);
                // All validation messages are joined with CRLF into one dialog, and nothing is
                // saved.
                if (!response.success)
                {
                    string errors = "";
                    foreach (var errorMsg in response.validationErrors)
                    {
                        errors += errorMsg.errorMsg + "\r\n";
                    }
                    MessageBox.Show(errors);
                    return;
                }

                //Save settings
                manageRestApiSettings.SaveSettings(uvm, RestApiSettingsModel);

                //Setup for API
                IsBusy = true;
                BusyMsg = "Updating...";
                // Settings are already saved by now, so a failed reset still leaves them stored;
                // its message is shown and the saved message follows anyway.
                MethodResponseObject uvmResetResponse = await manageUVM.ResetUVM(moduleBArguments.companyid, RestApiSettingsModel);
                IsBusy = false;

                if (!uvmResetResponse.Success)
                {
                    MessageBox.Show(uvmResetResponse.Message);
                }

                MessageBox.Show("Remote API settings have been saved.");

            }
            catch (Exception e)
            {
                IsBusy = false;
                MessageBox.Show(e.Message + (e.InnerException != null ? e.InnerException.Message : ""));
            }
        }

        public DelegateCommand LoadCommand_UnLock { get; set; }
        /// <summary>
        /// Replaces the model with the one ResetInvalidPwdAttempts returns and shrinks the window
        /// by the 50 added for the lock, e.g. 800 back to 750.
        /// </summary>
        private void OnLoadExecute_UnLock()
        {
            try
            {
                RestApiSettingsModel = manageRestApiSettings.ResetInvalidPwdAttempts(uvm, RestApiSettingsModel);
                pwd_IsLocked = false;
                formHeight -= formLockHeight;
                Application.Current.Dispatcher.Invoke(delegate
                {
                    Application.Current.MainWindow.Height = formHeight;
                });
                MessageBox.Show("Login unlocked.");

            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + (e.InnerException != null ? e.InnerException.Message : ""));
            }
        }



        /// <summary>
        /// Always allows leaving this view; IsNavigationTarget returning true lets Prism reuse this
        /// instance for every request.
        /// </summary>
        public void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            continuationCallback(true);
        }
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
        }
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {

        }


    }
}
