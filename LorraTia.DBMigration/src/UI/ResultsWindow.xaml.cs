/*
 * Shows a list of finished migrations, each with its database, result and log path, and opens a
 * log in Notepad when its link is clicked. The constructor copies the given list into an
 * observable collection bound to ResultsList.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using LorraTia.DBMigration.UI.Util;
using System.Windows.Navigation;

namespace LorraTia.DBMigration.UI
{
    public partial class ResultsWindow : Window
    {
        public ObservableCollection<Migration> Migrations { get; set; }
        public ResultsWindow(List<Migration> migrations, string installerName)
        {
            InitializeComponent();
            UIUtils.CenterOnParent(this, installerName);
            this.Migrations = new ObservableCollection<Migration>();
            foreach (Migration migration in migrations)
            {
                this.Migrations.Add(migration);
            }

            ResultsList.ItemsSource = Migrations;
        }
   
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // The link's original string is used directly as a file path; a missing file gets
                // an error box, and any failure while starting Notepad shows the path so the user
                // can open it by hand.
                if (File.Exists(e.Uri.OriginalString))
                {
                    Process.Start("notepad.exe", e.Uri.OriginalString);
                }
                else
                {
                    MessageBox.Show("Log file not found.", "Failed to open log", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch
            {
                MessageBox.Show("Please open log file manually. " + Environment.NewLine + Environment.NewLine + e.Uri.OriginalString, "Failed to open log", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }

    public class Migration
    {
        public string DatabaseName { get; set; } = "";
        public string DatabasePath { get; set; } = "";
        /// <summary>
        /// An entry that is never given a result reports Cancelled.
        /// </summary>
        public Result Result { get; set; } = Result.Cancelled;
        public string LogPath { get; set; } = "";

        public bool HasLog
        {
            get
            {
                // Any exception from the check counts as a log being present.
                try { return File.Exists(LogPath); }
                catch { return true; }
            }
        }
    }
}
