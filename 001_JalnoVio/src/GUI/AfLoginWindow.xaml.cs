/*
 * Runs the login screen: start-up checks first, then one credential check per attempt. The
 * constructor runs three checks in order: the configuration and database connection, the license
 * or trial state, and the database version. Failing the configuration or version check ends the
 * process. A login click copies the typed username and password into a User and hands it to a
 * BackgroundWorker, whose DoWork authenticates it. The completion handler reads the returned
 * User's Id and either shows a message, does nothing, or opens AfMainWindow and closes this
 * window. _loginInProcess is set by the click and cleared on completion, so only one attempt runs
 * at a time.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Xceed.Wpf.Toolkit;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

using JalnoVio.Globals;
using JalnoVio.Authentication;
using JalnoVio.Licensing;

namespace JalnoVio.GUI
{
    /// <summary>
    /// Interaction logic for AfLoginWindow.xaml
    /// </summary>
    public partial class AfLoginWindow
    {
        /// <summary>
        /// True from the moment a login starts until its worker completes; BtnLoginClick returns
        /// early while it is set.
        /// </summary>
        private bool _loginInProcess;

        #region IndividualEvents

        /// <summary>
        /// Set by IsConfigured and read by ValidateLicense, so IsConfigured must run first.
        /// </summary>
        private bool _isConfigured;

        public AfLoginWindow()
        {
            InitializeComponent();
            // The order matters: ValidateLicense depends on _isConfigured, and
            // ValidateDatabaseVersion needs a working connection string, which IsConfigured has
            // already tested.
            IsConfigured(); // Validity of configuration tool
            ValidateLicense();
            ValidateDatabaseVersion();

            TxtUsername.Focus();
        }

        private void IsConfigured()
        {
            _isConfigured = true;

            // The setting reads as null when the settings XML or its SqlConnectionString element
            // cannot be read, so a missing file also lands here.
            if(AFWideSettings.SqlConnectionString == null)
            {
                _isConfigured = false;
                MessageBox.Show("JalnoVio is not configured, please run the JalnoVio Configuration Utility from the Start Menu", "JalnoVio Configuration", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // Environment.Exit ends the process at once, so the return and the rest of the
                // constructor do not run.
                Environment.Exit(0);
                return;
            }

            #region Configured version test
            try
            {
                // Opening and closing a connection is enough to prove the connection string
                // reaches a server; any failure shows the exception text and exits.
                using (var sqlcon = new SqlConnection(AFWideSettings.SqlConnectionString))
                {
                    sqlcon.Open();
                    sqlcon.Close();
                }
            }
            catch (Exception exception)
            {
                _isConfigured = false;
                MessageBox.Show(exception.Message);
                Environment.Exit(0);
            }
            #endregion
        }

        private void ValidateDatabaseVersion()
        {
            string compatablevalue = AFWideSettings.CompatableDbVersion;
            // Stays "0.0.0" when AfSystem has no dbversion row, which can never equal the
            // compatible version, so that case also fails the check below.
            string currentvalue = "0.0.0";

            try
            {
                using (var sqlcon = new SqlConnection(AFWideSettings.SqlConnectionString))
                {
                    sqlcon.Open();
                    using (var cmd = new SqlCommand("SELECT afvalue from AfSystem where afkey = 'dbversion'", sqlcon))
                    {
                        SqlDataReader dbr = cmd.ExecuteReader();
                        dbr.Read();
                        if (dbr.HasRows)
                        {
                            // A database NULL becomes null, which also differs from the expected
                            // string and fails the comparison.
                            currentvalue = (dbr.IsDBNull(0)) ? null : dbr.GetString(0);
                        }
                    }
                    sqlcon.Close();
                }

            }
            catch (Exception exception)
            {
                // GeneralErrorMessage exits the process, so a failed query never reaches the
                // comparison.
                AFWideSettings.GeneralErrorMessage(exception.Message);
            }

            // An exact string comparison: the AfSystem value "0.0.4" matches CompatableDbVersion
            // "0.0.4", while "0.0.3" or "0.0.4 " does not.
            if (compatablevalue != currentvalue)
            {
                AFWideSettings.GeneralErrorMessage("The database version and the application version you are using are not compatable\nYou may need to upgrade\n\nSeek Assistance from the Administrator");
            }

        }
        #endregion

        private void ValidateLicense()
        {
            if (!_isConfigured)
            {
                Environment.Exit(0);
                return;
            }

            var licenseHandler = new LicenseHandler();
            var license = licenseHandler.IsLicensed();

            if(!license) // if not valid
            {
                // Reached only when IsLicensed is false; if IsInValidDemo is also false, the modal
                // LicenseWindow opens before the login form is used.
                if(!licenseHandler.IsInValidDemo()) // if trial is expired user needs to license
                {
                    var lw = new LicenseWindow {WindowStartupLocation = WindowStartupLocation.CenterScreen};
                    lw.ShowDialog();
                }
                else // license is invalid
                {
                    // This branch is a trial that is still valid: the user is told the DemoVolume
                    // asset limit and login continues.
                    MessageBox.Show("You are currently in Trial Mode\n\nYou will be limited to " + licenseHandler.DemoVolume + " assets so you can trail JalnoVio. When you hit this limit you will be required to enter a valid license key\n\nYou can enter a license key now from the Help Menu", "JalnoVio Trial", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
        }

        #region Event Handlers

        private void BtnLoginClick(object sender, RoutedEventArgs e)
        {
            if(_loginInProcess)
                return;

            _loginInProcess = true; // Stop user from clicking button twice

            // Shows the busy indicator while the worker runs; LoginbgwRunWorkerCompleted clears
            // it.
            Busy.IsBusy = true;
            #region Setting up BGW

            var loginbgw = new BackgroundWorker
                               {
                                   WorkerReportsProgress = false,
                                   WorkerSupportsCancellation = false
                               };
            loginbgw.DoWork += loginbgw_DoWork;
            loginbgw.RunWorkerCompleted += LoginbgwRunWorkerCompleted;

            #endregion

            // The credentials are read here on the UI thread and passed as the worker argument,
            // because DoWork runs on a pool thread and must not touch the controls.
            loginbgw.RunWorkerAsync(new User { Username = TxtUsername.Text, Password = TxtPassword.Password }); // kick off login process
        }

        private void LoginbgwRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // RunWorkerCompleted is raised on the thread that started the worker, which here is
            // the UI thread, so the windows below can be opened directly.
            var userdetails = (User)e.Result;

            // Id -1 means the credentials were not matched, and -2 closes the busy state with no
            // message; any other Id is a logged-in user.
            switch (userdetails.Id)
            {
                case -1:
                    MessageBox.Show("Username or Password not found or incorrect", "JalnoVio Login Message", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    break;

                case -2:
                    break;

                default:
                    var mainapp = new AfMainWindow(userdetails);
                    mainapp.Show();
                    // The main window is shown before the login window closes, so a window stays
                    // open throughout.
                    Close();
                    break;
            }
            Busy.IsBusy = false;
            _loginInProcess = false;
        }

        private void loginbgw_DoWork(object sender, DoWorkEventArgs e)
        {
            var loginuser = (User)e.Argument;
            // Authenticates a fresh User built from the argument's username and password, and its
            // result becomes e.Result for the completion handler.
            e.Result = new User().AuthenticateUser(new User
            {
                Username = loginuser.Username, 
                Password = loginuser.Password
            });
        }

        private void BtnCancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion

        private void TxtPasswordKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // The handler ignores sender and e, so passing nulls is enough, and the
                // _loginInProcess guard still blocks a second start.
                BtnLoginClick(null, null);
            }
        }
    }
}
