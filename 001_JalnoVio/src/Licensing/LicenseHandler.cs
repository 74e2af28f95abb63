using System;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;
using JalnoVio.Globals;
using Microsoft.Win32;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace JalnoVio.Licensing
{
    /// <summary>
    /// A licence is valid only while the licence server named by the LicenceServer element of
    /// the settings file accepts its key. The accepted key and the licensee the server names are
    /// kept in the AfSystem rows licensekey and licensedto, and every check asks the server again.
    /// </summary>
    internal class LicenseHandler
    {
        /// <summary>
        /// Trial mode holds while the database has fewer assets than this.
        /// </summary>
        public readonly int DemoVolume = 50;

        /// <summary>
        /// Asks the licence server about the stored key. No stored key is unlicensed.
        /// </summary>
        public bool IsLicensed()
        {
            string licensedTo;
            return ServerAccepts(AFWideSettings.ReturnDatabaseConfigurationItem("licensekey"), out licensedTo);
        }

        public bool IsInValidDemo()
        {
            int assetCount = 0;
            try
            {
                using (var sqlcon = new SqlConnection(AFWideSettings.SqlConnectionString))
                {
                    sqlcon.Open();
                    using (var cmd = new SqlCommand("SELECT COUNT(*) from Assets", sqlcon))
                    {
                        assetCount = (int)cmd.ExecuteScalar();
                    }
                    sqlcon.Close();
                }
            }
            catch (Exception exception)
            {
                AFWideSettings.GeneralErrorMessage(exception.Message);
            }
            return assetCount < DemoVolume;
        }

        /// <summary>
        /// Sends the key to the licence server and, when accepted, stores it with the licensee.
        /// showResult tells the user the outcome (the licence window only clears its box on
        /// failure, and ends the process on success).
        /// </summary>
        public bool License(string key, bool showResult)
        {
            string licensedTo;
            bool accepted = ServerAccepts(key, out licensedTo);
            if (accepted)
            {
                StoreLicense(key.Trim(), licensedTo);
            }
            if (showResult)
            {
                ShowLicenseResult(accepted, licensedTo);
            }
            return accepted;
        }

        /// <summary>
        /// Writes a licence request holding the serial to a file the user picks, to be sent to
        /// the vendor. The answer file that comes back is applied by ApplyValidatedSurety.
        /// </summary>
        public void ExportSurety(string serial)
        {
            var dlg = new SaveFileDialog
                          {
                              FileName = "JalnoVioLicenceRequest.txt",
                              DefaultExt = ".txt",
                              Filter = "Plain Text (*.txt)|*.txt",
                              InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)
                          };
            if (dlg.ShowDialog() != true) return;

            try
            {
                File.WriteAllText(dlg.FileName, serial);
                MessageBox.Show("The licence request was saved to\n" + dlg.FileName + "\n\nSend it to your vendor, then import the answer file you receive.", "JalnoVio Licence", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, "JalnoVio Licence", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Reads the licence key from an answer file the user picks and licenses with it, so it
        /// holds only where the licence server accepts that key.
        /// </summary>
        public void ApplyValidatedSurety()
        {
            var dlg = new OpenFileDialog
                          {
                              DefaultExt = ".txt",
                              Filter = "Plain Text (*.txt)|*.txt|All Files (*.*)|*.*"
                          };
            if (dlg.ShowDialog() != true) return;

            string key;
            try
            {
                key = File.ReadAllText(dlg.FileName);
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, "JalnoVio Licence", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            License(key, true);
        }

        public string CollectLicenseToName()
        {
            if (!IsLicensed()) return "Unlicensed";
            return "Licensed to " + AFWideSettings.ReturnDatabaseConfigurationItem("licensedto");
        }

        /// <summary>
        /// Posts the key to the licence server. Only a success answer accepts it, and its body
        /// names the licensee. A refusal, an unreachable or unset server and a blank key all
        /// give false.
        /// </summary>
        internal static bool ServerAccepts(string key, out string licensedTo)
        {
            licensedTo = null;
            if (string.IsNullOrWhiteSpace(key)) return false;
            try
            {
                using (var client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    licensedTo = client.UploadString(AFWideSettings.LicenseServerString, key.Trim());
                }
                return true;
            }
            catch (Exception)
            {
                licensedTo = null;
                return false;
            }
        }

        private static void StoreLicense(string key, string licensedTo)
        {
            try
            {
                AFWideSettings.SaveDatabaseConfigurationItem("licensekey", key);
                AFWideSettings.SaveDatabaseConfigurationItem("licensedto", licensedTo);
            }
            catch (Exception exception)
            {
                AFWideSettings.GeneralErrorMessage(exception.Message);
            }
        }

        private static void ShowLicenseResult(bool accepted, string licensedTo)
        {
            if (accepted)
            {
                MessageBox.Show("JalnoVio is now licensed to " + licensedTo + "\n\nPlease start JalnoVio again.", "JalnoVio Licence", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show("The license key was not accepted by the licence server.", "JalnoVio Licence", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
    }
}
