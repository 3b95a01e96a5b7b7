/*
 * A WPF view model lists template packages from a remote service, splits them into favorites and
 * all templates, and starts four actions on the selected one: editing it in Word, creating a new
 * one, filling it in, or picking a matter. Initialize must run first, because it fills the
 * settings field that every later service call reads. The remote lists are copied into observable
 * collections twice: the *Orig collections keep the full result, while Templates and Favorites
 * hold whatever passes the current search text. Favorites are stored through IManageFavorite as a
 * list of package ids and matched back to the downloaded packages by Id. The edit and create paths
 * first run the same installer and license check, and may ask for a key through a dialog that gets
 * this view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using LorraTia.HotDocsAdvance.Library;
using LorraTia.PM.StdComm;
using Microsoft.Win32;
using ModuleA.ZalsaLix;
using ModuleA.HotDocs;
using ModuleA.Models;
using ModuleA.Utilities;
using Log = ModuleA.Utilities.Log;
using Newtonsoft.Json;
using NavigationApp.Infrastructure.Interfaces;
using NavigationApp.Infrastructure.Services;
using NavigationApp.Infrastructure.Utilities;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Xceed.Wpf.Toolkit;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace ModuleA.ViewModels
{
    /// <summary>
    /// Prism view model for the template list screen, also reached through its navigation
    /// interfaces.
    /// </summary>
    public class ViewAViewModel : BindableBase, IConfirmNavigationRequest, INavigationAware, IInitAware
    {
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Re-entry guard for the matter picker; while it is true, further requests to show the
        /// matter list return at once.
        /// </summary>
        private bool matterScreenIsActive;
        private readonly IManageFavorite _manageFavorite;
        private readonly IStdComm _stdCommService;
        /// <summary>
        /// Passed by ref to InitializeAL.Init, which can replace it; ShowMatterList later puts this
        /// value in front of the matter header in the main window title.
        /// </summary>
        private string _title = "HotDocs Forms";
        private string _message;
        /// <summary>
        /// Both fields are public through License and LicenseCanceled so the installation dialog,
        /// which is given this view model, can be read back afterwards: the exact value "Canceled"
        /// aborts, and anything else in License is used as the key.
        /// </summary>
        private string _license;
        private string _licenseCanceled;

        private bool _isBusy;

        private string _busyMsg;


        public ICommand InitializeCommand { get; set; }
        /// <summary>
        /// Stays null until Initialize hands it by ref to InitializeAL.Init; every service call in
        /// this class reads it, so commands run before that see no settings.
        /// </summary>
        public Settings settings;


        public string Message
        {
            get => _message;
            set { SetProperty(ref _message, value); }
        }

        public string License
        {
            get { return _license; }
            set
            {
                _license = value;
                RaisePropertyChanged(nameof(License));
            }
        }

        public string LicenseCanceled
        {
            get { return _licenseCanceled; }
            set
            {
                _licenseCanceled = value;
                RaisePropertyChanged(nameof(LicenseCanceled));
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        public string BusyMsg
        {
            get { return _busyMsg; }
            set
            {
                _busyMsg = value;
                RaisePropertyChanged(nameof(BusyMsg));
            }
        }



        /// <summary>
        /// Templates and Favorites are the lists the view shows after filtering, and TemplatesOrig
        /// and FavoritesOrig keep the full lists the filter starts from. They hold the same package
        /// instances, so an isFavorite flag set through one list is seen through the other.
        /// </summary>
        public ObservableCollection<IWorkgroupModel> Workgroups { get; private set; }
        public ObservableCollection<ITemplatePackageModel> Templates { get; private set; }
        public ObservableCollection<ITemplatePackageModel> Favorites { get; private set; }
        public ObservableCollection<ITemplatePackageModel> TemplatesOrig { get; private set; }
        public ObservableCollection<ITemplatePackageModel> FavoritesOrig { get; private set; }
        public ObservableCollection<IFavoritesAndNonFavoritesModel> FavoritesAndNonFavoritesModel { get; private set; }

        public string Token { get; set; }

        public DelegateCommand LoadCommand { get; set; }
        public DelegateCommand LoadCommand_Workgroups { get; set; }
        public DelegateCommand LoadCommand_Templates { get; set; }
        public DelegateCommand LoadCommand_Favorites { get; set; }
        public DelegateCommand LoadCommand_ClearSearchFilter { get; set; }
        public DelegateCommand LoadCommand_AddToFavorites { get; set; }
        public DelegateCommand LoadCommand_AddToFavorites_FromContextMenu { get; set; }
        public DelegateCommand LoadCommand_LoadTemplate { get; set; }
        public DelegateCommand LoadCommand_CreateTemplate { get; set; }
        public DelegateCommand LoadCommand_ShowMatterList { get; set; }

        private ITemplatePackageModel _selectedTemplate;
        public ITemplatePackageModel SelectedTemplate
        {
            get => _selectedTemplate;
            set
            {
                _selectedTemplate = value;
                RaisePropertyChanged(nameof(SelectedTemplate));
            }
        }
        private string _searchText;
        /// <summary>
        /// Each assignment filters the lists right away and clears SelectedTemplate, so code that
        /// sets this property loses the current selection.
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set
            {
                _searchText = value;
                // The filter runs before change notification, so bound lists are already updated
                // when the view sees the new text; a null value throws from inside the filter.
                RestrictSearchCriteria(_searchText);
                RaisePropertyChanged(nameof(SearchText));
            }
        }
        public Log log = new Log();
        /// <summary>
        /// All commands are wired here, but no data is loaded until InitializeCommand runs.
        /// </summary>
        public ViewAViewModel(IDialogService dialogService, IManageFavorite manageFavorite, IStdComm stdCommService)
        {
            // Added to get by remote procedure which seems to be done over https
            // Attempt to fix HTTP requests "Could not create SSL/TLS secure channel"
            // https://stackoverflow.com/questions/25043702/could-not-create-ssl-tls-secure-channel
            // seems as if some of them require TLS v1.1 and v1.2
            System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
            _dialogService = dialogService;
            _manageFavorite = manageFavorite;

            _stdCommService = stdCommService;
            // The check compares the runtime type name of the injected service, so only that exact
            // class name triggers the developer-mode notice.
            if (_stdCommService.GetType().Name == "StdCommALByPass_Interview") { System.Windows.MessageBox.Show("HDIntApp is in Developer Mode.  Interaction with AL is only simulated."); }

            Message = "HotDocs";

            Workgroups = new ObservableCollection<IWorkgroupModel>();
            Templates = new ObservableCollection<ITemplatePackageModel>();
            TemplatesOrig = new ObservableCollection<ITemplatePackageModel>();
            Favorites = new ObservableCollection<ITemplatePackageModel>();
            FavoritesOrig = new ObservableCollection<ITemplatePackageModel>();
            FavoritesAndNonFavoritesModel = new ObservableCollection<IFavoritesAndNonFavoritesModel>();

            LoadCommand_Workgroups = new DelegateCommand(OnLoadExecute_Workgroups);
            LoadCommand_Templates = new DelegateCommand(OnLoadExecute_Templates);
            LoadCommand_Favorites = new DelegateCommand(OnLoadExecute_Favorites);
            LoadCommand_ClearSearchFilter = new DelegateCommand(OnLoadExecute_ClearSearchFilter);
            LoadCommand_AddToFavorites = new DelegateCommand(OnLoadExecute_AddToFavoritesCommand);
            LoadCommand_AddToFavorites_FromContextMenu = new DelegateCommand(OnLoadExecute_AddToFavorites_FromContextMenu);
            LoadCommand_LoadTemplate = new DelegateCommand(OnLoadExecute_LoadTemplateCommand);
            LoadCommand_CreateTemplate = new DelegateCommand(OnLoadExecute_CreateTemplateCommand);
            LoadCommand_ShowMatterList = new DelegateCommand(OnLoadExecute_ShowMatterList);
            ShowCommand = new DelegateCommand(ShowMethod);

            InitializeCommand = new DelegateCommand(Initialize);
        }
    
        private async void Initialize()
        {
            try
            {
                // Runs before the busy overlay is raised and before the second init, since
                // InitializeHD.Init and GetFavorites both need the settings this call fills.
                InitializeAL.Init(ref settings, ref _title, log, _stdCommService);
                IsBusy = true;
                BusyMsg = "Initializing ZalsaLix and HotDocs connection";
                
                await InitializeHD.Init(settings, log);
                // Loads templates and favorites, so the first screen is filled right after
                // start-up.
                await GetFavorites();
                IsBusy = false;
            }
            catch (Exception ex)
            {
                IsBusy = false;
                // Adds the inner exception text after two spaces when there is one; for example
                // "Timeout" with inner "Host down" becomes "Timeout  Host down". The same pattern
                // is used by every catch block below.
                var message = ex.Message + ((ex.InnerException?.Message != null) ? ("  " + ex.InnerException?.Message) : "");
                log.Write("Unable to Initialize.  " + message);
                MessageBox.Show("Unable to Initialize.  " + message);
            }


        }

        private async void OnLoadExecute()
        {

            await GetWorkGroups();

        }

        private async void OnLoadExecute_Workgroups()
        {
            // Work groups load only once; if the first call returns an empty list, the next call
            // tries again.
            if (Workgroups.Count > 0) { return; }
            await GetWorkGroups();

        }

        private async void OnLoadExecute_Templates()
        {

            await GetTemplates();

        }


        /// <summary>
        /// The overlay is cleared only when GetFavorites returns, and GetFavorites catches its own
        /// errors.
        /// </summary>
        private async void OnLoadExecute_Favorites()
        {
            IsBusy = true;
            BusyMsg = "Retrieving Templates and Favorites";
            await GetFavorites();
            IsBusy = false;
        }

        private void OnLoadExecute_AddToFavoritesCommand()
        {

            AddToFavorites();

        }

        private void OnLoadExecute_AddToFavorites_FromContextMenu()
        {

            AddToFavorites_FromContextMenu();

        }

        private async void OnLoadExecute_LoadTemplateCommand()
        {

            await LoadTemplate();

        }

        private async void OnLoadExecute_CreateTemplateCommand()
        {

            await CreateTemplate();

        }

        private async void OnLoadExecute_ShowMatterList()
        {

            await ShowMatterList();

        }

        /// <summary>
        /// Runs the installer and license check, then downloads the selected template and opens it
        /// for editing. When no key is installed, it asks for one and runs the installer a second
        /// time.
        /// </summary>
        private async Task LoadTemplate()
        {
            if (SelectedTemplate == null)
            {
                MessageBox.Show("Please, Select a Template");
                return;
            }

            try
            {
                var methodResult = new MethodResult();

                InstallerResult installerResult = new InstallerResult();
                var manageInstaller = new ManageInstaller();

                IsBusy = true;
                BusyMsg = "Running HotDocs Author Installation and License Check.  This may take a few minutes.";

                // The installer runs on a worker thread so the window stays responsive; IsBusy is
                // cleared inside the lambda, after the installer returns.
                await Task.Run(async () =>
                {
                    installerResult = await manageInstaller.RunHDAuthorInstallation(settings, "", log);
                    IsBusy = false;
                    return;
                });



                //if install fails check if license bad or missing
                if (!installerResult.success)
                {
                    // message is a collection of strings, so Contains looks for an entry equal to
                    // this exact text, trailing space included, and not for a substring.
                    if (installerResult.message != null && installerResult.message.Contains("License Key Required "))
                    {
                        IsBusy = true;
                        BusyMsg = "Running HotDocs Author Installation and License Check.  This may take a few minutes.";
                        // The dialog is given this view model, and this method then reads back
                        // only LicenseCanceled and License.
                        _dialogService.ShowInstallationDialog(this);

                        // LicenseCanceled is reset to an empty string so the next attempt does not
                        // abort at once.
                        if (LicenseCanceled == "Canceled") { MessageBox.Show("Installation of HotDocs Author canceled. Unable to edit template.  Author must be installed."); LicenseCanceled = ""; IsBusy = false; return; }

                        await Task.Run(async () =>
                        {
                            // Second run with the key from the dialog; installerResult is
                            // replaced, so the checks below only look at this run.
                            installerResult = await manageInstaller.RunHDAuthorInstallation(settings, License, log);
                            IsBusy = false;
                            return;
                        });

                        //now that we have a key check if it worked.
                        if (!installerResult.success)
                        {
                            methodResult.message += "HD Author Installation has Failed.  ";
                            // The installer message is a list of strings, appended one after another.
                            foreach (string s in installerResult.message)
                            {
                                methodResult.message += s;
                            }

                            log.Write(methodResult.message);
                            MessageBox.Show(methodResult.message);
                            return;
                        }

                        //if we just uploaded a template we need to update the template list
                        if (installerResult.message.Contains("Template Uploaded")) { await GetFavorites(); }
                        // Reached only after a successful second installer run; the return keeps
                        // the shared code below from running a second time.
                        await RunWordCreateWorkspaceLoadDoc();
                        return;

                    }
                    else
                    {
                        methodResult.message += "HD Author Installation has Failed.  ";
                        if (installerResult.message != null) { foreach (string s in installerResult.message) { methodResult.message += s; } }

                        log.Write(methodResult.message);
                        MessageBox.Show(methodResult.message);
                        return;
                    }

                }

                // Here the first installer run succeeded, so a new upload makes the list reload
                // before the edit starts.
                if (installerResult.message.Contains("Template Uploaded")) { await GetFavorites(); }
                await RunWordCreateWorkspaceLoadDoc();

            }
            catch (Exception ex)
            {
                IsBusy = false;
                var message = ex.Message + ((ex.InnerException?.Message != null) ? ("  " + ex.InnerException?.Message) : "");
                log.Write("Unable to edit template.  " + message);
                Mouse.OverrideCursor = null;
                MessageBox.Show("Unable to edit template.  " + message);

            }


        }



        /// <summary>
        /// Opens the selected template's live content in its default application, usually Word.
        /// When a newer copy of the same file already sits in the answer templates folder, the user
        /// may open that copy instead. The wait cursor is shown for the whole call and the old
        /// cursor is put back in finally.
        /// </summary>
        private async Task RunWordCreateWorkspaceLoadDoc()
        {
            System.Windows.Input.Cursor previousCursor = System.Windows.Input.Mouse.OverrideCursor;
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                // Replaces the selection with the latest version record, so
                // liveTemplatePackageVersionId below belongs to that version.
                SelectedTemplate = await ManageTemplate.GetLatestTemplateVersion(SelectedTemplate, settings, log);

                // An empty Guid means there is no live version to download, so the edit stops
                // before any download.
                if (SelectedTemplate.liveTemplatePackageVersionId == System.Guid.Empty) {
                    log.Write($"Guid was empty.  Template has no live package version.  Edit template aborted. Template: {SelectedTemplate.Id} {SelectedTemplate.Name} ");
                    MessageBox.Show("The selected template has no live version in HotDocs Advance, so it cannot be edited.");
                    return;
                }

                var _outDir = await TemplatePackageVersionService.GetContentFilesAsync(SelectedTemplate.liveTemplatePackageVersionId,
                    new TemplatePackageVersionRepo(), settings, log);
                log?.Write("RunWordCreateWorkspaceLoadDoc(): downloaded the Template.  " + _outDir);
                // An empty string from the manifest lookup switches to searching the folder
                // itself.
                var filename = TemplatePackageVersionService.GetMainFileFromManifest(_outDir, Settings.manifestFileName);
                log?.Write("RunWordCreateWorkspaceLoadDoc(): got filename from manifest.  " + filename);
                if (filename == "")
                {
                    log?.Write("RunWordCreateWorkspaceLoadDoc(): we can't get file from manifest, just pick first one from filesystem.  '*.docx'");
                    // Takes the first .docx the folder listing returns; if there is none, filename
                    // is null and the Path.Combine below throws, which the catch reports.
                    filename = Path.GetFileName(Directory.GetFiles(_outDir, "*.docx").FirstOrDefault());
                }
                // Only when a file with the same name already exists locally are the two copies
                // compared.
                if (System.IO.File.Exists(System.IO.Path.Combine(settings.Dir_AnswerTemplates, filename)))
                {
                    ManageWorkItem manageWorkItem = new ManageWorkItem();
                    //outdir filename
                    var outDocproperties = manageWorkItem.DocPropertyCheck(filename, _outDir, settings, log);
                    //local file
                    var localDocproperties = manageWorkItem.DocPropertyCheck(filename, settings.Dir_AnswerTemplates, settings, log);
                    // Only a strictly higher local revision number prompts the user. For example,
                    // local 7 against downloaded 5 asks; 5 against 5 falls through and the
                    // downloaded copy is used.
                    if (localDocproperties.RevisionNumber > outDocproperties.RevisionNumber)
                    {

                        //test run of word will use the old curor so set it back before running.
                        System.Windows.Input.Mouse.OverrideCursor = previousCursor; // Restore previous cursor.
                        // The normal cursor is restored just before this so the message box does
                        // not show a wait cursor, and set back to wait right after.
                        log.Write(String.Format("Local version is newer, prompt user if they prefer to use it.  Local: {0}  Downloaded{1}", localDocproperties.RevisionNumber, outDocproperties.RevisionNumber)); ;
                        var result = MessageBox.Show("A newer version of the template exists locally, would you prefer to use that one? If you select 'No', the local version will be overwritten.  Last modfied on " + localDocproperties.LastSaveTime + " by " + localDocproperties.LastAuthor, "Changes Exist", System.Windows.MessageBoxButton.YesNo);
                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                        // Yes opens the local file through the shell and skips the copy, so the
                        // local file is kept; No falls through to the copy below.
                        if (result == System.Windows.MessageBoxResult.Yes)
                        {
                            Process.Start(Path.Combine(settings.Dir_AnswerTemplates, filename));
                            return;
                        }
                    }
                }

                // CopyContentFilesForEditing returns the folder the files were copied to, and the
                // file named by the manifest in that folder is opened through the shell.
                Process.Start(Path.Combine(
                TemplatePackageVersionService.CopyContentFilesForEditing(SelectedTemplate.liveTemplatePackageVersionId,
                    new TemplatePackageVersionRepo(), settings, log),
                filename));
                return;
            }
            catch (Exception ex)
            {
                var message = ex.Message + ((ex.InnerException?.Message != null) ? ("  " + ex.InnerException?.Message) : "");
                log.Write("Unable to edit template.  Failed at file copy /run word step" + message);
                MessageBox.Show("Unable to create a new template.  " + message);

            }
            finally
            {

                // Runs on every exit, including the early returns, so the cursor set at the start
                // never stays on wait.
                System.Windows.Input.Mouse.OverrideCursor = previousCursor; // Restore previous cursor.
            }

        }



        /// <summary>
        /// Same installer and license flow as LoadTemplate, but on success it opens a blank starter
        /// document instead of downloading a template.
        /// </summary>
        private async Task CreateTemplate()
        {
            try
            {


                var methodResult = new MethodResult();

                InstallerResult installerResult = new InstallerResult();
                var manageInstaller = new ManageInstaller();

                IsBusy = true;
                BusyMsg = "Running HotDocs Author Installation and License Check.  This may take a few minutes.";

                await Task.Run(async () =>
                {
                    installerResult = await manageInstaller.RunHDAuthorInstallation(settings, "", log);
                    IsBusy = false;
                    return;
                });



                //if install fails check if license bad or missing
                if (!installerResult.success)
                {
                    // Exact entry match in the message list, as in LoadTemplate; any other failure
                    // goes to the else branch and stops.
                    if (installerResult.message != null && installerResult.message.Contains("License Key Required "))
                    {
                        IsBusy = true;
                        BusyMsg = "Running HotDocs Author Installation and License Check.  This may take a few minutes.";
                        _dialogService.ShowInstallationDialog(this);

                        if (LicenseCanceled == "Canceled") { MessageBox.Show("Installation of HotDocs Author canceled. Unable to edit template.  Author must be installed."); LicenseCanceled = "";  IsBusy = false; return; }

                        await Task.Run(async () =>
                        {
                            installerResult = await manageInstaller.RunHDAuthorInstallation(settings, License, log);
                            IsBusy = false;
                            return;
                        });

                        //now that we have a key check if it worked.
                        if (!installerResult.success)
                        {
                            methodResult.message += "HD Author Installation has Failed.  ";
                            foreach (string s in installerResult.message)
                            {
                                methodResult.message += s;
                            }

                            log.Write(methodResult.message);
                            MessageBox.Show(methodResult.message);

                            return;
                        }

                        //if we just uploaded a template we need to update the template list
                        if (installerResult.message.Contains("Template Uploaded")) { await GetFavorites(); }
                        // RunWordLoadDoc is synchronous, so this path does not wait on a download.
                        RunWordLoadDoc();
                        return;

                    }
                    else
                    {
                        methodResult.message += "HD Author Installation has Failed.  ";
                        if (installerResult.message != null) { foreach (string s in installerResult.message) { methodResult.message += s; } }

                        log.Write(methodResult.message);
                        MessageBox.Show(methodResult.message);

                        return;
                    }

                }

                if (installerResult.message.Contains("Template Uploaded")) { await GetFavorites(); }
                RunWordLoadDoc();

            }
            catch (Exception ex)
            {
                IsBusy = false;
                log.Write("Unable to create a new template.  " + ex.Message);
                Mouse.OverrideCursor = null;
                MessageBox.Show("Unable to create a new template.  " + ex.Message);

            }


        }

        /// <summary>
        /// Writes the embedded HotDocsDocument resource to Document1.docx and opens it in Word. The
        /// file is written again on each call, replacing any earlier copy in the same folder.
        /// </summary>
        private void RunWordLoadDoc()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // The temporary folder comes from the AL service; when it is null, empty or
                // whitespace, settings.Dir_Base is used instead. The service is asked twice, once
                // to test the value and once to use it.
                var abacusTempFolderPath = String.IsNullOrWhiteSpace(GetALSettings.GetALTemporaryDirectory(_stdCommService)) ? settings.Dir_Base : GetALSettings.GetALTemporaryDirectory(_stdCommService);

                // The file name is fixed, so each new template starts from the same path.
                var filename = "Document1.docx";
                var filepath = Path.Combine(abacusTempFolderPath, filename);
                //write the bytes of the file
                File.WriteAllBytes(filepath, ModuleA.Properties.Resources.HotDocsDocument);
                //open the word doc
                Process.Start("WINWORD.EXE", "\"" + filepath + "\"");

            }
            catch (Exception ex)
            {
                var message = ex.Message + ((ex.InnerException?.Message != null) ? ("  " + ex.InnerException?.Message) : "");
                log.Write("Unable to edit template.  Failed at word start up" + message);
                MessageBox.Show("Unable to create a new template.  " + message);

            }
            finally { Mouse.OverrideCursor = null; }

        }

        /// <summary>
        /// Setting SearchText already filters with the empty text and clears the selection, and the
        /// filter then runs once more with "".
        /// </summary>
        private void OnLoadExecute_ClearSearchFilter()
        {
            SearchText = "";
            RestrictSearchCriteria("");
        }

        /// <summary>
        /// Always allows navigating away; nothing on this screen holds navigation back.
        /// </summary>
        public void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            continuationCallback(true);
        }

        public async void OnNavigatedTo(NavigationContext navigationContext)
        {

        }

        /// <summary>
        /// Returning true tells Prism to reuse this instance for later navigation to the view, so
        /// lists and settings survive.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// Keeps only entries whose Name or Description contains the text, ignoring case through
        /// upper-casing both sides. For example "lease" becomes "LEASE" and matches a Name of
        /// "Commercial Lease". Every entry needs a non-null Name and Description.
        /// </summary>
        private void RestrictSearchCriteria(string searchText)
        {
            // The selection is cleared first because it may not be in the filtered result.
            SelectedTemplate = null;
            var filteredTemplates =
                TemplatesOrig.Where(item => item.Name.ToUpper().Contains(searchText.ToUpper()) ||
                                            item.Description.ToUpper().Contains(searchText.ToUpper()));

            // The bound collections are cleared and refilled in place, not replaced, so bindings
            // to Templates and Favorites keep working.
            Templates.Clear();
            foreach (var item in filteredTemplates)
            {
                Templates.Add(item);
            }

            var filteredFavorites =
                FavoritesOrig.Where(item => item.Name.ToUpper().Contains(searchText.ToUpper()) ||
                                          item.Description.ToUpper().Contains(searchText.ToUpper()));

            Favorites.Clear();
            foreach (var item in filteredFavorites)
            {
                Favorites.Add(item);
            }
        }

        /// <summary>
        /// Loads every work group and, for each one, its template packages, one service call per
        /// group, then fills Workgroups.
        /// </summary>
        public async Task GetWorkGroups()
        { 
            try
            {
                var src = await WorkgroupService.GetAllAsync(new WorkgroupRepo(), settings, null, log);
                Workgroups.Clear();
                foreach (Workgroup w in src)
                {
                    // Serializing and deserializing copies the library object into the model type,
                    // matching JSON properties by name.
                    string json = JsonConvert.SerializeObject(w);
                    IWorkgroupModel wgVM = JsonConvert.DeserializeObject<IWorkgroupModel>(json);
                    wgVM.TemplatePackages = new ObservableCollection<ITemplatePackageModel>();

                    // The packages are converted by the same JSON round trip; TemplatePackages is
                    // set just before, so the list starts empty for each group.
                    foreach (var t in JsonConvert.DeserializeObject<ICollection<ITemplatePackageModel>>(JsonConvert.SerializeObject(await LorraTia.HotDocsAdvance.Library.WorkgroupService.GetAllTemplatePackagesAsync(w.Id, new WorkgroupRepo(), new TemplatePackageVersionRepo(), settings, null, log))))
                    {
                        wgVM.TemplatePackages.Add(t);
                    }
                    Workgroups.Add(wgVM);
                }

            }
            catch (Exception e)
            {
                log.Write("Unable to get work groups.  " + e.Message);
                var message = e.Message + ((e.InnerException?.Message != null) ? ("  " + e.InnerException?.Message) : "");
                log.Write(message); MessageBox.Show(message);
            }
            
        }

        /// <summary>
        /// Reloads the full template list into Templates and TemplatesOrig, with no filter applied.
        /// </summary>
        public async Task GetTemplates()
        {
            // Clearing the search first keeps Templates in step with the unfiltered TemplatesOrig
            // being rebuilt below.
            SearchText = "";

            try
            {
                // Asks for pages of up to 1000 packages through the paging filter.
                var src = await TemplatePackageService.GetAllAsync(new TemplatePackageRepo(), new TemplatePackageVersionRepo(), settings, new PagingFilter { Size = 1000 }, log);
                Templates.Clear();
                TemplatesOrig.Clear();
                // One package is left out by an exact match on its name; all the rest go into both
                // lists as the same instance.
                foreach (TemplatePackage t in src)
                {
                    //exclude the "Example - employment"
                    if (t.name != "Example  employment agreement")
                    {
                        var json = JsonConvert.SerializeObject(t);
                        ITemplatePackageModel tpm = JsonConvert.DeserializeObject<ITemplatePackageModel>(json);
                        Templates.Add(tpm);
                        TemplatesOrig.Add(tpm);
                    }

                }


            }
            catch (Exception e)
            {
                log.Write("Unable to get Templates.  " + e.Message);
                var message = e.Message + ((e.InnerException?.Message != null) ? ("  " + e.InnerException?.Message) : "");
                log.Write(message); MessageBox.Show(message);
            }

        }

        /// <summary>
        /// Rebuilds FavoritesAndNonFavoritesModel, the two-group source of the view, made of a
        /// "Favorites" group and a "Templates" group. Templates are always loaded first. Favorites
        /// come from IManageFavorite, and if that call fails only the "Templates" group is added,
        /// so the template list still appears.
        /// </summary>
        public async Task GetFavorites()
        {
            SearchText = "";
            SelectedTemplate = null;

            try
            {
                // Cleared before the reload so a failure further down does not leave the old
                // groups next to new ones.
                FavoritesAndNonFavoritesModel.Clear();
                
                // Must finish before favorites are matched, because matching looks the stored ids
                // up in the new Templates list.
                await GetTemplates();
                   

                

                try
                {
                    //we don't want to fail if we can't get favorites from registry
                    TemplateFavoritesModel src = _manageFavorite.GetFavorites();
                    // Favorites and FavoritesOrig are rebuilt only after the stored list has been
                    // read, so a read failure leaves them as they were.
                    Favorites.Clear();
                    FavoritesOrig.Clear();
                    foreach (TemplateFavoriteModel f in src.TemplatePackages)
                    {
                        // Each stored id is matched against every template, and the matching
                        // instance is marked and added to both favorite lists; ids with no
                        // matching template add nothing.
                        foreach (ITemplatePackageModel t in Templates)
                        {
                            if (t.Id == f.TemplatePackageId)
                            {
                                t.isFavorite = true;
                                Favorites.Add(t);
                                FavoritesOrig.Add(t);
                            }
                        }

                        //once we find a favorite and add that to the favorites we need to go make sure we aren't getting favorites called something that isn't favorite from the orig list
                        foreach (ITemplatePackageModel t in TemplatesOrig)
                        {
                            if (t.Id == f.TemplatePackageId)
                            {
                                t.isFavorite = true;
                            }
                        }
                    }

                    // Favorites is sorted by name, while FavoritesOrig keeps the stored order.
                    ObservableSort.Sort(Favorites, s => s.Name);

                    //if we get to here without failed favorites request then we know we can build the list off the templates, otherwise all will be non-favorites
                    FavoritesAndNonFavoritesModel.Add(new IFavoritesAndNonFavoritesModel { Name = "Favorites", templatePackagesModel = Favorites });

                }
                catch { log.Write("We could not get favorites from registry, so continue with just Templates.  ");  }
                finally
                {
                    // Runs after success or failure, so "Templates" is always the last group and
                    // "Favorites" appears in front of it only when favorites loaded.
                    FavoritesAndNonFavoritesModel.Add(new IFavoritesAndNonFavoritesModel { Name = "Templates", templatePackagesModel = Templates });
                }

            }
            catch (Exception e)
            {
                log.Write("Error on Template List Retrieval.  " + e.Message);
                MessageBox.Show("Error on Template List Retrieval.  " + e.Message);

                var message = e.Message + ((e.InnerException?.Message != null) ? ("  " + e.InnerException?.Message) : "");
                log.Write(message); MessageBox.Show(message);
            }

        }
   
        /// <summary>
        /// Uses the selected package's isFavorite flag as the state it should end in: false removes
        /// it from both favorite lists, true adds it to both. The full favorite list is then saved
        /// and the visible one sorted.
        /// </summary>
        public void AddToFavorites()
        {
            if (SelectedTemplate == null)
            {
                MessageBox.Show("Please, Select a Template");
                return;
            }

            // The flag is read, not flipped, so a caller must change it first, as
            // AddToFavorites_FromContextMenu does.
            if (!SelectedTemplate.isFavorite)
            {
                SelectedTemplate.isFavorite = false;
                FavoritesOrig.Remove(SelectedTemplate);
                Favorites.Remove(SelectedTemplate);
            }
            else
            {
                Favorites.Add(SelectedTemplate);
                FavoritesOrig.Add(SelectedTemplate);
                SelectedTemplate.isFavorite = true;
            }

            //Convert to TemplateFavoritesModel Model
            TemplateFavoritesModel model = new TemplateFavoritesModel()
            {
                TemplatePackages = new List<TemplateFavoriteModel>()
            };
            // The stored list is built from FavoritesOrig, the full list, so favorites hidden by
            // an active search are still saved.
            foreach (ITemplatePackageModel f in FavoritesOrig)
            {
                // Only package ids are stored; names and other data are looked up again from the
                // template list on the next load.
                model.TemplatePackages.Add(new TemplateFavoriteModel() {TemplatePackageId = f.Id});
            }

            //Save Favorites to registry
            _manageFavorite.EditFavorites(model);

            // Sorting happens after the save, so the stored order follows FavoritesOrig and not
            // this sorted list.
            ObservableSort.Sort(Favorites, s => s.Name);
        }

        /// <summary>
        /// Flips the flag and then saves, so the same menu item adds a package that is not a
        /// favorite and removes one that is. With nothing selected, AddToFavorites shows its
        /// prompt.
        /// </summary>
        public void AddToFavorites_FromContextMenu()
        {
            if (SelectedTemplate != null) { SelectedTemplate.isFavorite = !SelectedTemplate.isFavorite; }
            AddToFavorites();
        }

        public ICommand ShowCommand { get; set; }

        /// <summary>
        /// Fills in the selected template. A document-only template is downloaded straight to the
        /// final path, and one with an interview opens RunInterviewView with the session data. The
        /// wait cursor is cleared in finally on every exit.
        /// </summary>
        private async void ShowMethod()
        {
            if (SelectedTemplate == null)
            {
                MessageBox.Show("Please, Select a Template");
                return;
            }

            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                
                // These fields are set on the current selection before it is replaced by the
                // latest version record below.
                SelectedTemplate.interviewMethod = 3;
                SelectedTemplate.isAssembled = false;
                SelectedTemplate.hasInterview = false;


                //get the latest version in case there is a new version that hasn't been posted to live (if we are developing a template but it is not ready to post live)
                SelectedTemplate = await ManageTemplate.GetLatestTemplateVersion(SelectedTemplate, settings, log);


                // No live version means nothing can be assembled, so the fill stops here.
                if (SelectedTemplate.liveTemplatePackageVersionId == System.Guid.Empty)
                {
                    log.Write($"Guid was empty.  Template has no live package version.  FILL template aborted. Template: {SelectedTemplate.Id} {SelectedTemplate.Name} ");
                    MessageBox.Show("The selected template has no live version in HotDocs Advance, so it cannot be filled.");
                    return;
                }

                ManageWorkItem manageWorkItem = new ManageWorkItem();

                // Starts the session and returns the ids and target path that every later step
                // uses.
                ManageWorkItem.WorkItemExecutionItems workItemExecutionItems = await manageWorkItem.RunSession(SelectedTemplate, settings, _stdCommService);

                log?.Write("WorkItemExecutionItems", workItemExecutionItems);

                //if the template includes documents we need to scan for them, cut and paste the filename to overwrite the filename from AL (which is from the JSON response

                var docs = await manageWorkItem.GetDocList(workItemExecutionItems.workItemId, settings);
                // Only the first document's name is used below, and only when at least one exists.
                bool gotDoc = docs.Count() > 0;

                //FormX#ABC#.docx, if the template has a form id and if this is a doc not an interview file name
                if (gotDoc)
                {
                    // The first document's name without its extension is given to FormIDSubs to
                    // rewrite the target path.
                    string f = Path.GetFileNameWithoutExtension(docs.FirstOrDefault().fileName);
                    workItemExecutionItems.finalDocPathAndFileName = FileNameRules.FormIDSubs(workItemExecutionItems.finalDocPathAndFileName, f);

                }

                var _filename = Path.GetFileName(workItemExecutionItems.finalDocPathAndFileName);
                var _path = Path.GetDirectoryName(workItemExecutionItems.finalDocPathAndFileName);

                // With no interview and at least one document, the document is downloaded straight
                // away with no interview screen. Otherwise the code goes on to the interview.
                if (!SelectedTemplate.hasInterview & gotDoc)
                {
                    // Asks before replacing an existing file; Cancel returns without downloading.
                    if (File.Exists(Path.Combine(_path, _filename)))
                    {
                        var dr = MessageBox.Show("A file with the name " + _filename + " already exists in the current directory.  Would you like to overwrite it? ", "File Exists", MessageBoxButton.OKCancel);
                        if (dr == MessageBoxResult.Cancel) { return; }
                    }
                    await manageWorkItem.DownloadDocs(workItemExecutionItems.newAssemblySessionIdDoc, workItemExecutionItems.workItemId, _filename, _path, settings);
                    Mouse.OverrideCursor = null;
                    return;
                }

                // The script returned here is passed to the interview view below, together with
                // the work item and settings.
                var script = await manageWorkItem.RunInterview(workItemExecutionItems, settings);




                // The view reads the parameters under these exact keys, so a renamed key must
                // change on both sides.
                var p = new NavigationParameters();
                p.Add("WorkItemExecutionItems", workItemExecutionItems);
                p.Add("Settings", settings);
                p.Add("Script", script);

                _dialogService.ShowInterview("RunInterviewView", p);

                return;
            }
            catch (HotDocsServiceException ex)
            {
                var message = ex.Message + ((ex.InnerException?.Message != null) ? ("  " + ex.InnerException?.Message) : "");
                log.Write(message); MessageBox.Show(message);
            }
            catch (Exception ex)
            {
                var message = ex.Message + ((ex.InnerException?.Message != null) ? ("  " + ex.InnerException?.Message) : "");
                log.Write(message); MessageBox.Show(message);
            }
            finally { Mouse.OverrideCursor = null; }
        }

        /// <summary>
        /// Blocks the calling thread until PickMatter returns. The flag stops a second call while
        /// one is still open, and an exception is swallowed so the flag is still reset.
        /// </summary>
        private void ShowMatterListBlocking()
        {
            if (this.matterScreenIsActive) { return; }
            // if one is already requested return
            this.matterScreenIsActive = true;

            try
            {
                // hold up the screen until the script returns
                _stdCommService.PickMatter();
            }
            catch (System.Exception)
            {
            }

            // this is to track whether the matter has been acceessed
            this.matterScreenIsActive = false;
        }
        /// <summary>
        /// Shows the AL matter picker without blocking the window and puts the chosen matter in the
        /// main window title. It refuses to run when the service is not initialized or a picker is
        /// already open.
        /// </summary>
        private async Task ShowMatterList()
        {
            // PickMatter needs an initialized AL connection, so the picker is never opened without
            // one.
            if (!_stdCommService.Initialized)
            {
                MessageBox.Show("Error: Communication with AL was not initialized.");
                log.Write("Error: Communication with AL was not initialized.");
                return;
            }

            // A second request while the picker is open is ignored without any message.
            if (matterScreenIsActive) { return; }
            else
            {
                matterScreenIsActive = true;
                log.Write("Show Matter Screen.");
                IsBusy = true; BusyMsg = "Please select a Matter.";

                try
                {
                await Task.Run(() =>
                     {
                         // PickMatter blocks until the user chooses a matter, so it runs on a
                         // worker thread to keep the window responsive; if it throws,
                         // the finally block below resets matterScreenIsActive.
                         HDIntResponsePickMatter result = _stdCommService.PickMatter();
                         log.Write("Selected Matter: " + result.matter.matter + " " + result.matter.casenum + " " + result.matter.uid);

                         // Both parts are trimmed; for example matter "Estate Plan " with case
                         // number " 1042" gives "Estate Plan #: 1042".
                         string header = result.matter.matter.Trim() + " #: " + result.matter.casenum.Trim();
                         // When both parts are blank the header is exactly " #: ", and the title
                         // is left unchanged.
                         if (header != " #: ")
                         {
                             // The main window belongs to the UI thread, so the title is set
                             // through the dispatcher from this worker thread.
                             Application.Current.Dispatcher.Invoke(new Func<string>(() => Application.Current.MainWindow.Title = _title + "  -  " + header));
                         }
                         IsBusy = false;
                         return;
                     });
                }
                catch (Exception ex)
                {
                    var message = ex.Message + ((ex.InnerException?.Message != null) ? ("  " + ex.InnerException?.Message) : "");
                    log.Write("Unable to select a matter.  " + message);
                    MessageBox.Show("Unable to select a matter.  " + message);
                }
                finally
                {
                    // Runs whether PickMatter returned or threw, so a failed pick does not leave
                    // the picker blocked or the overlay shown.
                    IsBusy = false;
                    matterScreenIsActive = false;
                }
            }
        }
        
        /// <summary>
        /// Returns an answer set with three named variables, all set to empty strings.
        /// </summary>
        private ZalsaLixVariableAnswerSetModel TestData_ZalsaLixQuestionTypeTest()
        {
            ZalsaLixVariableAnswerSetModel zalsaLixVariableAnswerSetModel = new ZalsaLixVariableAnswerSetModel()
            {

                AbacusFormGen = new List<VariableAndAnswer>()
                {
                    new VariableAndAnswer{Name="File_Casecode", Value=""},
                    new VariableAndAnswer{Name="File_Matter", Value=""},
                    new VariableAndAnswer{Name="File_Attorney", Value=""}
                }
            };
            return zalsaLixVariableAnswerSetModel;
        }
    }

}
