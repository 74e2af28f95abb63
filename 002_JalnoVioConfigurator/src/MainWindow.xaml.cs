using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using JalnoVio.Globals;
using JalnoVioConfigurator.Configuration;
using Microsoft.SqlServer.Management.Common;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace JalnoVioConfigurator
{
    /// <summary>
    /// WPF application configurator for JalnoVio Client
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Public Fields

        internal static MainWindow AfConfigWindow;

        #endregion

        #region Private Fields

        /// <summary>
        /// Database configuration class instance
        /// </summary>
        private readonly DatabaseConfiguration _databaseConfiguration = new DatabaseConfiguration();

        /// <summary>
        /// Database configuration groups
        /// </summary>
        private DatabaseConfigurationItems _connectionconfig = new DatabaseConfigurationItems();

        /// <summary>
        /// State if masterpassword in confirmed don't reprompt
        /// </summary>
        private bool _isMasterAdmin;

        /// <summary>
        /// State if JalnoVio Client app settings file is present
        /// </summary>
        private bool _applicationSettingsFilePresent = true;

        /// <summary>
        /// State if database setup completed successfully
        /// </summary>
        private readonly bool _completedDatabaseSetup = true;

        #endregion

        #region Public Constructors

        /// <summary>
        /// Standard constructor for WPF window
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            // This is only a warning; the utility carries on unelevated and a later save may fail.
            if (HostData.GetMachineOs().Contains("Windows 7") && !UacHelper.IsProcessElevated)
            {
                MessageBox.Show("This configuration utility may need to make changes to a JalnoVio application file which requires elevated permissions. The changes are to save the SQL Server connection information.\n\nAsset Force Configurator has detected that it is running without elevated privledges. \n\nYou can enable elevated privileges by running this configuration tool as administrator, alternatively seek advice from your Administrator"
                    , "Process not Elevated Message", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

            BtnSaveSqlConfiguration.IsEnabled = false;

            // The settings file existing is taken to mean the client was configured before, so its
            // stored connection is loaded.
            if (!ConfigurationActive())
            {
                // NewInstall returns true when the user answers No to connecting to an existing
                // database, which starts the creation wizard.
                if (NewInstall())
                {
                    _applicationSettingsFilePresent = false;
                    _completedDatabaseSetup = false;

                    using (var newDatabase = new CreateNewDatabase())
                    {
                        newDatabase.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        newDatabase.ShowDialog();

                        _completedDatabaseSetup = newDatabase.CompletedSetupProcess;
                    }

                    // If the wizard was cancelled or creation failed, the configurator ends: a window
                    // closed inside its constructor cannot then be shown.
                    if (_completedDatabaseSetup)
                        IntialiseFormData();
                    else
                        Environment.Exit(0);
                }
                else
                {
                    // Connecting to an existing database leaves the form empty; the settings file
                    // is created on the first save.
                    _applicationSettingsFilePresent = false;
                }
            }
            else
            {
                IntialiseFormData();
            }
        }

        /// <summary>
        /// Check if the JalnoVio client has been configured before
        /// </summary>
        /// <returns></returns>
        private bool ConfigurationActive()
        {
            return File.Exists(AFWideSettings.AppSettingsXmlLocation);
        }

        /// <summary>
        /// Prompts user to indicate if JalnoVio configurator user is running a new setup
        /// </summary>
        /// <returns></returns>
        private bool NewInstall()
        {
            var result = MessageBox.Show("Configurator has detected this is a new installation of JalnoVio Client\n\nConnect to a existing database?",
                "Existing Database?",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question,
                MessageBoxResult.Yes);

            // Yes is the default, so pressing Enter chooses an existing database and skips the
            // creation wizard.
            return result == MessageBoxResult.No;
        }

        /// <summary>
        /// Get the current configuration for the client and supply to the UI
        /// </summary>
        private void IntialiseFormData()
        {
            _connectionconfig = _databaseConfiguration.GetDatabaseConfiguration();
            TxtServerInstance.Text = _connectionconfig.ServerInstance;
            TxtDatabaseName.Text = _connectionconfig.DatabaseName;
            TxtSqlServerUsername.Text = _connectionconfig.SqlUsername;
            TxtSqlServerPassword.Password = _connectionconfig.SqlPassword;
            RadioSqlOption.IsChecked = _connectionconfig.IsSqlAuthentication;
            RadioWindowsOption.IsChecked = !_connectionconfig.IsSqlAuthentication;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Attempt to connect to configured database with new parameters
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnTestSqlConfiguration_Click_1(object sender, RoutedEventArgs e)
        {
            if (SqlFormDataValid())
            {
                _connectionconfig.ServerInstance = TxtServerInstance.Text;
                _connectionconfig.DatabaseName = TxtDatabaseName.Text;
                _connectionconfig.IsSqlAuthentication = RadioSqlOption.IsChecked != null &&
                                                        RadioSqlOption.IsChecked.Value;
                _connectionconfig.SqlUsername = TxtSqlServerUsername.Text;
                _connectionconfig.SqlPassword = TxtSqlServerPassword.Password;

                // Save is enabled only after a successful test, and any later edit disables it
                // again, so only tested details can be saved.
                if (_databaseConfiguration.TestDatabaseConnectionString(
                    _databaseConfiguration.MakeConnectionString(_connectionconfig)))
                {
                    BtnSaveSqlConfiguration.IsEnabled = true;
                }
            }
            else
            {
                MessageBox.Show("Database Connection Details are missing\n\nPlease complete all fields",
                    "Data Error",
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Check form stat and fill form data is valid
        /// </summary>
        /// <returns></returns>
        private bool SqlFormDataValid()
        {
            if (string.IsNullOrWhiteSpace(TxtServerInstance.Text))
                return false;

            // Username and password are not checked here, so blank SQL credentials still reach the
            // connection test.
            if (string.IsNullOrWhiteSpace(TxtDatabaseName.Text))
                return false;

            return true;
        }

        /// <summary>
        /// Text Changed event handler to configure availability of form actions
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (RadioSqlOption.IsChecked != null && RadioSqlOption.IsChecked.Value)
            {
                TxtSqlServerUsername.IsEnabled = true;
                TxtSqlServerPassword.IsEnabled = true;
            }
            else
            {
                TxtSqlServerUsername.IsEnabled = false;
                TxtSqlServerPassword.IsEnabled = false;
            }

            // Any edit to connection details invalidates the last successful test.
            BtnSaveSqlConfiguration.IsEnabled = false;
        }

        /// <summary>
        /// Password changed event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TxtSqlServerPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // TextChanged ignores its arguments, so passing null is enough to rerun the same
            // checks.
            TextChanged(null, null);
        }

        /// <summary>
        /// Radio option check event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadioSql_Checked(object sender, RoutedEventArgs e)
        {
            TextChanged(null, null);
        }

        /// <summary>
        /// Write the configured database details to JalnoVio application file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnSaveSqlConfiguration_Click(object sender, RoutedEventArgs e)
        {
            // The settings file is created the first time Save is used on a machine where it did
            // not exist.
            if (!_applicationSettingsFilePresent)
            {
                var dc = new DatabaseConfiguration();
                _applicationSettingsFilePresent = dc.InitaliseApplicationSettings();
            }

            // The saved string is built from the details stored by the last successful test, not
            // from the current form text.
            AFWideSettings.SaveConfigurationItem("SqlConnectionString",
                _databaseConfiguration.MakeConnectionString(_connectionconfig));
        }

        /// <summary>
        /// On Form close event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnClose_Click_1(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Tab item pre preview event handler to prompt for master password to enter dialog
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dbactions_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // PreviewMouseDown fires before the tab switches, so the prompt runs first; once the
            // password matches it is not asked again for this window. Until then the click is
            // handled here, so it does not select the tab itself.
            if (!_isMasterAdmin)
                ValidateMasterAdminPassword();
            e.Handled = !_isMasterAdmin;
        }

        /// <summary>
        /// Prompt for master password and validate against configured password
        /// </summary>
        private void ValidateMasterAdminPassword()
        {
            string providedPassword;
            using (var getPassword = new PasswordPrompt("Please enter the Master Password"))
            {
                getPassword.Owner = this;
                getPassword.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                getPassword.ShowDialog();
                providedPassword = getPassword.EnteredPassword;
            }

            // A blank or cancelled entry returns without changing the selected tab or the admin
            // state.
            if (string.IsNullOrWhiteSpace(providedPassword))
                return;

            // The comparison is exact and case-sensitive against the value stored in the database
            // configuration.
            _isMasterAdmin = AFWideSettings.ReturnDatabaseConfigurationItem("masterpassword") == providedPassword;

            if (!_isMasterAdmin)
            {
                // A wrong password sends the user back to the configuration tab.
                dbconfig.IsSelected = true;
                dbconfig.Focus();
            }
            else
            {
                dbactions.IsSelected = true;
                dbactions.Focus();
            }
        }

        /// <summary>
        /// Prompt for new master password and then save into the JalnoVio database
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnUpdateMasterPassword_Click_1(object sender, RoutedEventArgs e)
        {
            string providedPassword;
            using (var getPassword = new PasswordPrompt("Please Enter a New Master Password"))
            {
                getPassword.Owner = this;
                getPassword.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                getPassword.ShowDialog();
                providedPassword = getPassword.EnteredPassword;
            }

            try
            {
                // A blank entry leaves the existing master password unchanged.
                if (string.IsNullOrWhiteSpace(providedPassword))
                    return;

                AFWideSettings.SaveDatabaseConfigurationItem("masterpassword", providedPassword);
                MessageBox.Show("New Password Saved", "Password Actions", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Single button to trigger database backup proccess
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnBackupDatabase_Click(object sender, RoutedEventArgs e)
        {
            var backup = new DatabaseActions();
            backup.backupDatabaseResult += backup_backupDatabaseResult;
            backup.backupDatabaseServerError += backup_backupDatabaseServerError;
            backup.BackupDatabase();
        }

        /// <summary>
        /// Backup database server error event handler
        /// </summary>
        /// <param name="resultMessage"></param>
        /// <param name="e"></param>
        private void backup_backupDatabaseServerError(string resultMessage, EventArgs e)
        {
            MessageBox.Show(resultMessage,
                "SQL Backup Server Error",
                MessageBoxButton.OK,
                MessageBoxImage.Hand);
        }

        /// <summary>
        /// Backup database result event handler
        /// </summary>
        /// <param name="result"></param>
        /// <param name="e"></param>
        private void backup_backupDatabaseResult(ServerMessageEventArgs result, EventArgs e)
        {
           // Server messages from the backup are reported through the Error property of the event
           // arguments, even on success.
           MessageBox.Show(result.Error.Message,
                "Backup Result",
                MessageBoxButton.OK,
                MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Button for database restore click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnRestoreDatabase_Click(object sender, RoutedEventArgs e)
        {
            string backupToRestore;

            using (var getBackupFile = new AvailableBackupFiles())
            {
                getBackupFile.Owner = this;
                getBackupFile.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                getBackupFile.ShowDialog();
                backupToRestore = getBackupFile.FileToRestore;
            }

            // A null file means the picker was closed without a choice, so no restore is started.
            if (backupToRestore != null)
            {
                var restore = new DatabaseActions();
                restore.restoreDatabaseServerError += restore_restoreDatabaseServerError;
                restore.restoreDatabaseServerResult += restore_restoreDatabaseServerResult;
                restore.RestoreDatabase(backupToRestore);
            }
        }

        /// <summary>
        /// Resore database server class result message
        /// </summary>
        /// <param name="result"></param>
        /// <param name="e"></param>
        private void restore_restoreDatabaseServerResult(ServerMessageEventArgs result, EventArgs e)
        {
            // The restore result is shown under the title "Backup Result".
            MessageBox.Show(result.Error.Message,
                "Backup Result",
                MessageBoxButton.OK,
                MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Restore database server error event handler
        /// </summary>
        /// <param name="error"></param>
        /// <param name="e"></param>
        private void restore_restoreDatabaseServerError(string error, EventArgs e)
        {
            MessageBox.Show(error,
                "SQL Restore Error",
                MessageBoxButton.OK,
                MessageBoxImage.Asterisk);
        }

        #endregion
    }
}
