using System;
using System.Windows;
using JalnoVioConfigurator.Configuration;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace JalnoVioConfigurator
{
    /// <summary>
    /// WPF window to setup a new JalnoVio database
    /// </summary>
    public partial class CreateNewDatabase : IDisposable
    {
        #region Public Fields

        internal static CreateNewDatabase Createnewdatabase;

        /// <summary>
        /// Flag if user completed database setup.
        /// </summary>
        public bool CompletedSetupProcess;

        #endregion

        #region Private Fields

        /// <summary>
        /// The database configuration group
        /// </summary>
        private readonly DatabaseConfigurationItems _databaseConfiguration = new DatabaseConfigurationItems();

        private string _masterPassword;

        #endregion

        #region Public Constructors

        /// <summary>
        /// Standard constructor for existing form designer  code
        /// </summary>
        public CreateNewDatabase()
        {
            InitializeComponent();
            Createnewdatabase = this;
            // Later steps stay disabled until each previous step passes its check, so the wizard
            // can only be walked forward in order.
            Step2.IsEnabled = false;
            Step3.IsEnabled = false;
            Step4.IsEnabled = false;
            BtnStep1Next.IsEnabled = false;
            BtnStep2Next.IsEnabled = false;
            // Checking the radio raises Checked, which runs IsStep1Populated and disables the
            // username and password boxes for the Windows default.
            RadioWindowsOption.IsChecked = true;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Required for IDisposable; no resources are held
        /// </summary>
        public void Dispose()
        {
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Are buttons enabled when details have been populated
        /// </summary>
        private void IsStep1Populated()
        {
            // Next stays disabled unless the checks below re-enable it, so every change
            // re-validates from scratch rather than keeping an earlier enabled state.
            BtnStep1Next.IsEnabled = false;

            // IsChecked is a nullable bool, so null is treated the same as unchecked, which means
            // Windows authentication.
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

            // Validate step 1 entered details
            if (!string.IsNullOrWhiteSpace(TxtServerInstance.Text))
            {
                // With SQL authentication both username and password must be non-blank; with
                // Windows authentication only the server instance is required.
                if (RadioSqlOption.IsChecked != null && RadioSqlOption.IsChecked.Value)
                {
                    if (!string.IsNullOrWhiteSpace(TxtSqlServerUsername.Text) &&
                        !string.IsNullOrWhiteSpace(TxtSqlServerPassword.Password))
                        BtnStep1Next.IsEnabled = true;
                }
                else
                {
                    BtnStep1Next.IsEnabled = true;
                }
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Evennt handler the on form cancel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            var result = MessageBox.Show("Are you sure you want to stop the Database creation process?",
                "Confirm Cancel",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question,
                MessageBoxResult.No);

            if (result == MessageBoxResult.Yes)
                Close();
        }

        /// <summary>
        /// Text changed handler to validate entered details
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextChangedStep1(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            IsStep1Populated();
        }

        /// <summary>
        /// Text Changed event handler for password box to valididate entered details
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TxtSqlServerPassword_PasswordChangedStep1(object sender, RoutedEventArgs e)
        {
            IsStep1Populated();
        }

        /// <summary>
        /// Radio button checked event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadioStep1_CheckedStep1(object sender, RoutedEventArgs e)
        {
            IsStep1Populated();
        }

        /// <summary>
        /// Handles focus swapping to next step of the configuration process
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnStep1Next_Click_1(object sender, RoutedEventArgs e)
        {
            // Credentials are copied even under Windows authentication; IsSqlAuthentication
            // decides whether they are used.
            _databaseConfiguration.ServerInstance = TxtServerInstance.Text;
            _databaseConfiguration.SqlUsername = TxtSqlServerUsername.Text;
            _databaseConfiguration.SqlPassword = TxtSqlServerPassword.Password;
            _databaseConfiguration.IsSqlAuthentication = RadioSqlOption.IsChecked != null && RadioSqlOption.IsChecked.Value;

            var dc = new DatabaseConfiguration();

            // If the engine is not reachable the wizard stays on step 1 with no message from this
            // method.
            if (dc.IsDatabaseEngineAccessable(_databaseConfiguration))
            {
                Step2.IsEnabled = true;
                // Step 1 is locked once passed, so the server details used for the database check
                // and creation cannot change underneath them.
                Step1.IsEnabled = false;
                Step2.Focus();
                Step2.IsSelected = true;
            }
        }

        /// <summary>
        /// Validate that the entered database name is acceptable
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TxtDatabaseName_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Both the database name box and the master password box share this handler, so Next
            // needs both to be non-blank.
            if(!string.IsNullOrWhiteSpace(TxtDatabaseName.Text) && !string.IsNullOrWhiteSpace(TxtMasterPassword.Text))
                BtnStep2Next.IsEnabled = true;
            else
                BtnStep2Next.IsEnabled = false;
        }

        /// <summary>
        /// Check if database does not already exist and move to next configurator step
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnStep2Next_Click_1(object sender, RoutedEventArgs e)
        {
            var testConfig = new DatabaseConfiguration();
            // The name is checked against the server before it is accepted; on a clash nothing is
            // stored and focus returns to the name box.
            if (!testConfig.IsDatabasePresent(_databaseConfiguration, TxtDatabaseName.Text))
            {
                // The master password is only saved after creation succeeds, so it is held here
                // until the completion callback.
                _masterPassword = TxtMasterPassword.Text; //store entered master password.
                _databaseConfiguration.DatabaseName = TxtDatabaseName.Text;
                Step2.IsEnabled = false;
                Step3.IsEnabled = true;
                Step3.Focus();
                Step3.IsSelected = true;
                PopulateStep3DatabaseDetails();
            }
            else
            {
                MessageBox.Show("There is already a database with the name '" + TxtDatabaseName.Text +
                                "' on the SQL server\n\nChoose a different database name", "Database Conflict",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);

                TxtDatabaseName.Focus();
            }
        }

        /// <summary>
        /// Populate database details form
        /// </summary>
        private void PopulateStep3DatabaseDetails()
        {
            LblDatabaseServer.Content = _databaseConfiguration.ServerInstance;
            LblDatabaseName.Content = _databaseConfiguration.DatabaseName;
            LblAuthType.Content = _databaseConfiguration.IsSqlAuthentication
                ? "SQL Authentication"
                : "Intergrated Authentication";
            LblUsername.Content = _databaseConfiguration.IsSqlAuthentication
                ? _databaseConfiguration.SqlUsername
                : "NA";
            // The password is masked with a fixed string, so its length is not shown.
            LblPassword.Content = _databaseConfiguration.IsSqlAuthentication
                ? "*************"
                : "NA";
        }

        /// <summary>
        /// Trigger database creation process
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnStep3Next_Click(object sender, RoutedEventArgs e)
        {
            var databaseCreation = new DatabaseConfiguration();
            // The handler is attached before CreateNewDatabase is called so a result raised during
            // that call is not missed.
            databaseCreation.DatabaseCompleteResult += Databasecreation_DatabaseCompleteResult;
            databaseCreation.CreateNewDatabase(_databaseConfiguration);
        }

        /// <summary>
        /// Database creation process has finished, check state, update UI with results
        /// </summary>
        /// <param name="result"></param>
        /// <param name="e"></param>
        private void Databasecreation_DatabaseCompleteResult(bool result, EventArgs e)
        {
            // The master password is written only when creation succeeded; a failed creation
            // leaves no master password set.
            if (result)
            {
                var dc = new DatabaseConfiguration();
                dc.SetMasterPassword(_masterPassword);
            }

            // MainWindow reads this after ShowDialog returns to decide whether to continue or
            // close.
            CompletedSetupProcess = result;

            Step3.IsEnabled = false;
            Step4.IsEnabled = true;
            Step4.Focus();
            Step4.IsSelected = true;
            TxtBlockResult.Text = result
                ? "Database created successfully\n\nYou may now launch JalnoVio"
                : "Database not created.\n\nPlease review the application event log for errors";
        }

        /// <summary>
        /// Close the application
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnResultClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion
    }
}
