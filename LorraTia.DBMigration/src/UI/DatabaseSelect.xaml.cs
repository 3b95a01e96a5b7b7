/*
 * Collects which data directories to migrate. The directory passed in is always included, and
 * sibling directories under its parent that contain abacus.add, other than a fixed set of standard
 * folders, are offered as optional, unticked entries. With no extra candidates the list is saved
 * and returned at once; otherwise the window is shown modally for the user to tick entries, and
 * its button saves the ticked paths and closes. Saving rewrites a one-line, comma-separated file
 * of ticked paths under the default directory's Sync\Logs\DataMigration folder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LorraTia.DBMigration.UI.Util;

namespace LorraTia.DBMigration.UI
{
    public partial class DatabaseSelect : Window
    {
        public ObservableCollection<DataDir> DataDirs { get; set; }

        private string _rootDir;
        private string _defaultDataDir;
        private string _dataDirsFile;

        private List<string> defaultFolders = new List<string>() { "Data01", "Dashboards", "help", "Masters", "Pictures", "Programs", "Sample", "Sounds", "Spell" };
        public DatabaseSelect(string dataDir, string installerName)
        {
            InitializeComponent();
            UIUtils.CenterOnParent(this, installerName);
            // Uppercased so it matches the uppercased folder paths compared in GetDataDirs.
            _rootDir = Directory.GetParent(dataDir).ToString().ToUpper();
            _defaultDataDir = dataDir;
            _dataDirsFile = Path.Combine(dataDir, "Sync", "Logs", "DataMigration", "DataDirs.txt");

            DataDirs = new ObservableCollection<DataDir>() { new DataDir() { Optional = false, Migrate = true, Path = dataDir } };
        }

        public List<string> GetAllDataDirs()
        {
            GetDataDirs();

            if (DataDirs.Count == 1)
            {
                this.PrintDataDirs();
                return DataDirs.Where(x => x.Migrate).Select(x => x.Path).ToList();
            }
            else
            {
                // Blocks until the window closes; ticked entries are read afterwards whether or
                // not the button saved them.
                base.ShowDialog();
                return DataDirs.Where(x => x.Migrate).Select(x => x.Path).ToList();
            }
        }

        private void PrintDataDirs()
        {
            if (File.Exists(_dataDirsFile))
            {
                // Deleting first makes AppendText produce a file holding only this run's single
                // line.
                File.Delete(_dataDirsFile);
            }

            System.IO.Directory.CreateDirectory(Path.Combine(_defaultDataDir, "Sync", "Logs", "DataMigration"));

            using (StreamWriter writer = File.AppendText(_dataDirsFile))
            {
                writer.WriteLine(string.Join(",", DataDirs.Where(x => x.Migrate).Select(x => x.Path).ToList()));
            }
        }

        private void GetDataDirs()
        {
            List<string> filteredDirs = new List<string>(Directory.GetDirectories(this._rootDir))
                .Where(x => !defaultFolders.Any(y => x.ToUpper() == Path.Combine(this._rootDir, y.ToUpper()))).ToList();

            foreach (string dir in filteredDirs)
            {
                if (File.Exists(Path.Combine(dir, "abacus.add")))
                {
                    DataDirs.Add(new DataDir() { Optional = true, Migrate = false, Path = dir });
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.PrintDataDirs();
            this.Close();
        }
    }

    public class DataDir
    {
        public bool Optional { get; set; }
        public bool Migrate { get; set; }
        public string Path { get; set; }
    }

}
