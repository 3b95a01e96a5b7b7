/*
 * Drives a wizard that migrates a source database into a destination database from the inputs on
 * its pages. Each action first rebuilds a SettingsMigration from the text boxes and radio buttons,
 * which also points the shared log at the source database's folder. It then hands those settings,
 * the log and a progress subscriber wrapping AddMessage to a MigrationService. Page 1 tests the
 * connection and fills in the database and schema names; entering Page 2 tests again and starts
 * the migration on a background thread. Progress text flows back through AddMessage onto the UI
 * thread, where known error phrases relabel the completion page.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Xceed.Wpf.Toolkit;
using LorraTia.DBMigration.BL;
using LorraTia.DBMigration.UI;
using LorraTia.DBMigration.UI.Util;
using Microsoft.Win32;
using System.ComponentModel;
using Microsoft.Extensions.Configuration;

namespace LorraTia.DBMigration
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by every MigrationService this window creates; its paths are set again on each
        /// UpdateSettingsWithUserInputs call.
        /// </summary>
        private Log log = new Log();
        private IConfigurationRoot configJson { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Replaced by a new object on each UpdateSettingsWithUserInputs call, so between calls it
        /// holds the settings last built; ShowLog_OnClick and GetDBName_OnClick read it.
        /// </summary>
        SettingsMigration settingsMigration = new SettingsMigration();
      
        private void RaisePropertyChanged(string propName)
        {
            if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(propName)); }
        }

        public MainWindow()
        {
                InitializeComponent();
               
                // Binds the XAML's binding expressions to the window itself.
                DataContext = this;
                string img = "LorraTia_icon.png";
                Application.Current.MainWindow.Icon =
              BitmapFrame.Create(new System.Uri("pack://application:,,,/Images/" + img));

                txtProcOutput.Text = "";

                log.Write("Start Log Interface");
                
                // Both validators are wired here: PreviewTextInput rejects keystrokes before they
                // land, while TextChanged cleans text arriving by other routes, such as pasting or
                // assignment from GetDBName_OnClick.
                txtDBName.TextChanged += txtDBName_TextChanged;
                this.txtDBName.PreviewTextInput += txtDBName_PreviewTextInput;

                // Prefills the destination connection string; UpdateSettingsWithUserInputs copies
                // whatever text the box then holds into the settings unchanged.
                txtConnxPG.Text = "Host=127.0.0.1;Port=5432;Username=alsuop;Password={p};Database=postgres;Persist Security Info=True;SearchPath=public;Client Encoding=utf8;";
        }

        public void AddMessage(string text)
        {
            // BeginInvoke queues the update on the UI thread without waiting, so the migration
            // thread can report through here; each line is prepended, keeping the newest at the
            // top, e.g. "14:05:09 Processing...".
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ErrorCheck(text);
                txtProcOutput.Text = $"{DateTime.Now.ToString("HH:mm:ss")} {text}\r\n" + txtProcOutput.Text;
            }));
        }

        private bool ErrorCheck(string text)
        {
            // Matches by substring anywhere in the message, so any progress line embedding one of
            // these phrases switches the completion page to its error wording; nothing in this
            // window resets it.
            if (text.Contains("Data Retrieval Error.") ||
               text.Contains("Create Table Error.") ||
               text.Contains("Data Write Error.") ||
               text.Contains("Error Creating Function.") ||
               text.Contains("Create Schema Error.") ||
               text.Contains("PreCheck Service Error.") ||
               text.Contains("Chunking Error.") ||
               text.Contains("Reset Auto Inc Error.") ||
               text.Contains("Migration of Permissions Error.") ||
               text.Contains("Creating LawsysINI Error.") ||
               text.Contains("Problem with AbacusComDLL."))
            {
                ErrorMessageFlag();
                return true;
            }
            return false;
        }

        //This flag is set so that user will be aware that the process was completed, but with errors.
        public void ErrorMessageFlag()
        {
            this.Page3.Title = "Completed with Errors. ";
            this.txtCompletedMsg.Text = "The process has completed with errors.  Please check the log. ";
        }

        #region Event Handling

        private void Page2_Enter(object sender, RoutedEventArgs e)
        {
            // The connection test runs synchronously on the UI thread before the migration starts;
            // on failure Next is disabled, so the user must go back and correct the inputs.
            var yn = CheckDbConnx();

            if (yn == true)
            {
                RunMigration();
            }
            else
            {
                Page2.CanSelectNextPage = false;
                Page2.CanSelectPreviousPage = true;
            }
        }


        #region Page1 One Dest DB using data01 to its determine file name
        private bool CheckDbConnx()
        {
            var progressEventSubscribe = new ProgressEventSubscribe(AddMessage);
            // Building settings here also replaces settingsMigration and reconfigures the log,
            // which GetDBName_OnClick relies on when it reads IsNewDBInstallation afterwards.
            var settings = UpdateSettingsWithUserInputs();
            var migrationService = new MigrationService(settings, progressEventSubscribe, log);

            ResponseObject<string> toConnx = migrationService.MigrateDB_TestConnx();

            if (!toConnx.success)
            {
                // A null message shows an empty box.
                Xceed.Wpf.Toolkit.MessageBox.Show(toConnx.message ?? "");
            }

            return toConnx.success;

        }

        #endregion

        private void RunMigration()
        {
            var progressEventSubscribe = new ProgressEventSubscribe(AddMessage);
            // Settings are read from the controls here, before the thread starts, because WPF
            // controls can only be used from the thread that owns them; the lambda captures the
            // finished object.
            var settings = UpdateSettingsWithUserInputs();

            Thread migrationThread = new Thread(() =>
            {
                try
                {
                    AddMessage("Processing...");

                    var migrationService = new MigrationService(settings, progressEventSubscribe, log); ;

                    // Runs the whole migration on this background thread; progress arrives through
                    // progressEventSubscribe, and Next is enabled only after it returns.
                    migrationService.MigrationWorkflow();

                    // Invoke marshals back to the UI thread, which owns Page2.
                    this.Dispatcher.Invoke(() =>
                    {
                        Page2.CanSelectNextPage = true;
                    });
                }
                catch (Exception ex)
                {
                    // Joins the outer and inner messages, e.g. "Copy failed Timeout" for an
                    // exception "Copy failed" wrapping one with "Timeout"; with no inner exception
                    // a trailing space remains.
                    var exMessage = $"{ex.Message} {(ex.InnerException == null ? "" : ex.InnerException.Message)}";
                    log.Write("Migration process ended with an error. " + exMessage);
                    System.Windows.MessageBox.Show("Migration process ended with an error.  Please see logs for more detail. ");

                    this.Dispatcher.Invoke(() =>
                    {
                        Page3.Title = "Completed with a critical error. ";
                        txtCompletedMsg.Text = "Completed with Error. Please see log for more details";
                        // Both directions are enabled so the user can either view the result page
                        // or go back and retry.
                        Page2.CanSelectNextPage = true;
                        Page2.CanSelectPreviousPage = true;
                    });
                }
            });

            // A background thread does not keep the process alive, so closing the window ends the
            // run with it.
            migrationThread.IsBackground = true;
            migrationThread.Start();
        }

        #endregion

        #region Additional events
        private void ShowLog_OnClick(object sender, RoutedEventArgs e)
        {
            DirectoryInfo logDirInfo = new DirectoryInfo(settingsMigration.LogFilePath);
            // Takes the most recently written file whose name contains both fragments, from the
            // log folder of the settings last built; before any build this is a default
            // SettingsMigration's LogFilePath.
            FileInfo logFileInfo = (from f in logDirInfo.GetFiles()
                                    where f.Name.Contains("AL-DataMigration") && f.Name.Contains(".log")
                                    orderby f.LastWriteTime descending
                                    select f).FirstOrDefault();
            if (logFileInfo == null)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("No log file found in " + logDirInfo.FullName);
                return;
            }

            System.Diagnostics.Process prc = new System.Diagnostics.Process();
            prc.StartInfo.FileName = logFileInfo.FullName;
            // Shell execution opens the log in whatever application is associated with its
            // extension.
            prc.StartInfo.UseShellExecute = true;
            prc.Start();
        }

        private void BrowseSourceDB_OnClick(object sender, RoutedEventArgs e)
        {
            var sourceFile = new OpenFileDialog();
            var result = sourceFile.ShowDialog();
            if (result == true)
            {
                txtConnxADS.Text = sourceFile.FileName;
            }
        }

        private void GetDBName_OnClick(object sender, RoutedEventArgs e)
        {
            var yn = CheckDbConnx();

            if (yn == true)
            {
                // Reads the field just rebuilt inside CheckDbConnx, so it mirrors rdoNewDB at the
                // moment of the click.
                if (settingsMigration.IsNewDBInstallation)
                {
                    var settings = UpdateSettingsWithUserInputs();
                    // A new installation derives the names from the customer id and "data01"; the
                    // else branch calls the parameterless overload instead.
                    var (dbName, alSchemaName, auditSchemaName) = settings.GetDBNameAndSchema(settings.CustomerId, "data01");

                    // Assigning txtDBName.Text raises TextChanged, so the derived name passes
                    // through the same validation as typed input.
                    txtDBName.Text = dbName;
                    txtALSchemaName.Text = alSchemaName;
                    txtAuditSchemaName.Text = auditSchemaName;

                    Page1.CanSelectNextPage = true;
                    Page1.CanSelectPreviousPage = true;
                }
                else
                {
                    var (dbName, alSchemaName, auditSchemaName) = UpdateSettingsWithUserInputs().GetDBNameAndSchema();

                    txtDBName.Text = dbName;
                    txtALSchemaName.Text = alSchemaName;
                    txtAuditSchemaName.Text = auditSchemaName;

                    Page1.CanSelectNextPage = true;
                    Page1.CanSelectPreviousPage = true;
                }
            }
            else
            {
                Page1.CanSelectNextPage = false;
                Page1.CanSelectPreviousPage = true;
            }
        }

        private void rdoAdv_Checked(object sender, RoutedEventArgs e)
        {
            // The guard lets this handler run before txtConnxADS has been created, as when Checked
            // fires during loading; the mode is still recorded.
            if (txtConnxADS != null)
            {
                borderCustomerId.Visibility = Visibility.Hidden;
                txtCustomerId.Visibility = Visibility.Hidden;

                borderConnxADS.Height = 70;
                txtConnxADS.Height = 70;
            }
            // Holds only until the next UpdateSettingsWithUserInputs, which recreates
            // settingsMigration and sets this flag from rdoNewDB instead.
            settingsMigration.IsNewDBInstallation = false;
        }

        private void rdoNewDB_Checked(object sender, RoutedEventArgs e)
        {
            borderCustomerId.Visibility = Visibility.Visible;
            txtCustomerId.Visibility = Visibility.Visible;
            settingsMigration.IsNewDBInstallation = true;

            borderConnxADS.Height = 50;
            txtConnxADS.Height = 50;
        }

        private SettingsMigration UpdateSettingsWithUserInputs()
        {
            // A fresh object on each call means no value from an earlier run carries over; the
            // field is replaced, not updated.
            settingsMigration = new SettingsMigration();

            settingsMigration.PGConnectionInfo.connectionString = txtConnxPG.Text;
            settingsMigration.DestinationDBName = txtDBName.Text;
            settingsMigration.DestinationDBEncoding = cboEncoding.Text;
            settingsMigration.ALSchemaName = txtALSchemaName.Text;
            settingsMigration.AuditSchemaName = txtAuditSchemaName.Text;
            // The source folder, e.g. "data" for "data\abacus.add", is also what
            // UpdateLogPathLocation receives, so every rebuild points the shared log at it again.
            settingsMigration.SourceDBFilePath = System.IO.Path.GetDirectoryName(txtConnxADS.Text);
            settingsMigration.UpdateADSConnectionInfo_DatabasePath(txtConnxADS.Text);
            settingsMigration.CustomerId = txtCustomerId.Text;
            settingsMigration.IsNewDBInstallation = rdoNewDB.IsChecked.Value;
            string logPath = settingsMigration.UpdateLogPathLocation(settingsMigration.SourceDBFilePath);
            log.ConfigureLogPaths(logPath, "UI");
            log.Write("Source DB: " + txtConnxADS.Text);
            log.Write("Dest DB: " + txtDBName.Text);

            return this.settingsMigration;
        }

        #endregion

        #region Textbox Validations

        private void txtDBName_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ValidateDBName(e);
        }

        private void ValidateDBName(TextCompositionEventArgs e)
        {
            // Runs per keystroke on e.Text, usually one character. Digits pass Int32.TryParse;
            // letters pass only within 97 to 122, the ASCII range 'a' to 'z', so 'A' (65) is
            // rejected. Longer text fails char.TryParse and leaves c as '\0', so it passes only if
            // it all parses as an integer, e.g. "12".
            Int32 intResult;
            var IsNumber = Int32.TryParse(e.Text, out intResult);

            char c;
            char.TryParse(e.Text, out c);
            var IsCharacter = ((c > 96) && (c < 123));
            var IsUnderscore = (c == '_');
            
            if (IsNumber || IsCharacter || IsUnderscore)
            {
                e.Handled = false;
            }
            else
            {
                // Marking the event handled stops the character from reaching the text box.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Contains the steps to validate the db name
        /// </summary>
        private void txtDBName_TextChanged(object sender, EventArgs e)
        {
            // Setting Text inside this handler raises TextChanged again whenever the value
            // differs, so the handler also runs on its own corrected output.
            txtDBName.Text = txtDBName.Text.Replace(" ", "");
            bool success = true;
            string validatedDBName = txtDBName.Text;

            // Each disallowed character is removed along with all its repeats through Replace,
            // e.g. "9Db" becomes "9b".
            foreach (char item in txtDBName.Text)
            {
                string text = item.ToString();
                Int32 i;
                var IsNumber = Int32.TryParse(text, out i);

                char c;
                char.TryParse(text, out c);
                var IsCharacter = ((c > 96) && (c < 123));
                var IsUnderscore = (c == '_');

                if (!(IsNumber || IsCharacter || IsUnderscore))
                {
                    success = false;
                    //remove invalid character
                    validatedDBName = validatedDBName.Replace(text, "");
                }
            }

            //Must start with character
            char dbNameChar;
            char.TryParse(validatedDBName.Length > 0 ? validatedDBName.Substring(0, 1) : "", out dbNameChar);
            var IsFirstCharacter = (dbNameChar > 96 && dbNameChar < 123);
            // Only one leading character is dropped per run, so "9b" becomes "b"; a second leading
            // digit is handled when the reassignment runs the handler again.
            if (!IsFirstCharacter && validatedDBName.Length > 0)
            {
                success = false;
                validatedDBName = validatedDBName.Substring(1, validatedDBName.Length - 1);
            }

            //Must be at least 3 characters
            if (validatedDBName.Length < 3)
            {
                success = false;
                // Continuing the example, "b" becomes "ab_b"; an emptied box becomes "ab_", and
                // the prefix also supplies a leading letter.
                validatedDBName = "ab_" + validatedDBName;
            }

            txtDBName.Text = validatedDBName;

            // success is false whenever any step altered the text.
            if (!success)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Database name can only be lowercase characters (a-z), integers and underscores.  It must begin with a character.  It cannot contain spaces. It must be more than 2 characters");
            }
        }

        #endregion
    }
}
