/*
 * Shows the restorable backup files found on the database server in a grid and lets the user pick
 * one. The list is loaded once, in the constructor, through
 * DatabaseActions.QueryBackupFilesOnServer. The caller reads FileToRestore after the window
 * closes: Restore stores the chosen file name, while Cancel or no selection leaves it null.
 */
using JalnoVioConfigurator.Configuration;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace JalnoVioConfigurator
{
    public partial class AvailableBackupFiles : Window, IDisposable
    {
        /// <summary>
        /// Rows built from server file names starting with "af-". It is set once here and then used
        /// as the grid's source.
        /// </summary>
        readonly List<RestorationFiles> _backupFiles;
        /// <summary>
        /// Stays null unless Restore is clicked with a row selected, so callers must treat null as
        /// nothing to restore.
        /// </summary>
        public string FileToRestore;
        public AvailableBackupFiles()
        {
            InitializeComponent();
            var database = new DatabaseActions();
            // The server query runs on the UI thread before the window is shown. On failure it
            // shows its own message and returns only the rows it managed to read.
            _backupFiles = database.QueryBackupFilesOnServer();
            PopulateDataGrid();
        }

        private void PopulateDataGrid()
        {
            DataGridBackupFiles.ItemsSource = _backupFiles;
        }

        public void Dispose()
        {
        }

        private void BtnRestore_Click(object sender, RoutedEventArgs e)
        {
            // With no row selected, SelectedIndex is -1, and the window stays open with nothing
            // chosen.
            if (DataGridBackupFiles.SelectedIndex < 0)
            {
                return;
            }
            // The selected row's own record is used: sorting a column reorders the grid's rows, so
            // the row index need not index _backupFiles.
            FileToRestore = ((RestorationFiles) DataGridBackupFiles.SelectedItem).FileName;
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            FileToRestore = null;
            Close();
        }
    }
}
