using System;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Xml.Linq;
using JalnoVio.Authentication;
using JalnoVio.Globals;
using Microsoft.SqlServer.Management.Common;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace JalnoVioConfigurator.Configuration
{
    /// <summary>
    /// The SQL Server connection details of the JalnoVio database
    /// </summary>
    public class DatabaseConfigurationItems
    {
        public string ServerInstance { get; set; }
        public string DatabaseName { get; set; }
        public bool IsSqlAuthentication { get; set; }
        public string SqlUsername { get; set; }
        public string SqlPassword { get; set; }
    }

    /// <summary>
    /// Reads and writes the JalnoVio client's connection settings and creates a new JalnoVio database.
    /// </summary>
    class DatabaseConfiguration
    {
        public delegate void DatabaseCompleteResultHandler(bool result, EventArgs e);
        public event DatabaseCompleteResultHandler DatabaseCompleteResult;

        /// <summary>
        /// Licence server written into a new settings file
        /// </summary>
        private const string DefaultLicenceServer = "http://127.0.0.1:8095/";

        /// <summary>
        /// Name of the embedded schema and seed script
        /// </summary>
        private const string DatabaseScriptResource = "JalnoVioDatabase.sql";

        /// <summary>
        /// Returns the connection details held in the client's settings file. A missing file or
        /// connection string gives blank details.
        /// </summary>
        public DatabaseConfigurationItems GetDatabaseConfiguration()
        {
            var items = new DatabaseConfigurationItems();
            try
            {
                var builder = new SqlConnectionStringBuilder(AFWideSettings.SqlConnectionString);
                items.ServerInstance = builder.DataSource;
                items.DatabaseName = builder.InitialCatalog;
                items.IsSqlAuthentication = !builder.IntegratedSecurity;
                items.SqlUsername = builder.UserID;
                items.SqlPassword = builder.Password;
            }
            catch (Exception ex)
            {
                ReportError("Connection Settings Error", ex);
            }
            return items;
        }

        /// <summary>
        /// Builds the connection string for the details, with Windows (integrated) or SQL Server
        /// authentication.
        /// </summary>
        public string MakeConnectionString(DatabaseConfigurationItems databaseConfiguration)
        {
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = databaseConfiguration.ServerInstance,
                InitialCatalog = databaseConfiguration.DatabaseName ?? string.Empty,
                IntegratedSecurity = !databaseConfiguration.IsSqlAuthentication
            };

            if (databaseConfiguration.IsSqlAuthentication)
            {
                builder.UserID = databaseConfiguration.SqlUsername;
                builder.Password = databaseConfiguration.SqlPassword;
            }

            return builder.ConnectionString;
        }

        /// <summary>
        /// Opens a connection with the connection string; a failure is shown to the user and
        /// logged.
        /// </summary>
        public bool TestDatabaseConnectionString(string connectionString)
        {
            try
            {
                using (var cn = new SqlConnection(connectionString))
                {
                    cn.Open();
                    cn.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                ReportError("Database Connection Error", ex);
                return false;
            }
        }

        /// <summary>
        /// Writes the client's settings file, and its folder, afresh with the elements the client
        /// reads. AFWideSettings.SaveConfigurationItem only updates elements that exist, so
        /// every element is written, the connection string blank unless one is given.
        /// </summary>
        public bool InitaliseApplicationSettings(string sqlConnectionString = "")
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(AFWideSettings.AppSettingsXmlLocation));

                new XDocument(new XDeclaration("1.0", "utf-8", null),
                    new XElement("ApplicationSettings",
                        new XElement("SqlConnectionString", sqlConnectionString),
                        new XElement("LicenceServer", DefaultLicenceServer)))
                    .Save(AFWideSettings.AppSettingsXmlLocation);
                return true;
            }
            catch (Exception ex)
            {
                ReportError("Application Settings Error", ex);
                return false;
            }
        }

        /// <summary>
        /// Can the SQL Server engine be reached with the details
        /// </summary>
        public bool IsDatabaseEngineAccessable(DatabaseConfigurationItems databaseConfiguration)
        {
            return TestDatabaseConnectionString(MakeServerConnectionString(databaseConfiguration));
        }

        /// <summary>
        /// Is there already a database of that name on the server. When the server cannot be
        /// asked, the error is shown and the name is taken as present, so nothing is created.
        /// </summary>
        public bool IsDatabasePresent(DatabaseConfigurationItems databaseConfiguration, string databaseName)
        {
            try
            {
                using (var cn = new SqlConnection(MakeServerConnectionString(databaseConfiguration)))
                {
                    cn.Open();
                    using (var sqlCmd = new SqlCommand("SELECT COUNT(*) FROM sys.databases WHERE name = @databasename", cn))
                    {
                        sqlCmd.Parameters.AddWithValue("databasename", databaseName);
                        return (int) sqlCmd.ExecuteScalar() > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                ReportError("Database Check Error", ex);
                return true;
            }
        }

        /// <summary>
        /// Creates the database, runs the schema and seed script in it and writes the client's
        /// settings file, then raises DatabaseCompleteResult with the outcome.
        /// </summary>
        public void CreateNewDatabase(DatabaseConfigurationItems databaseConfiguration)
        {
            bool result;
            try
            {
                using (var cn = new SqlConnection(MakeServerConnectionString(databaseConfiguration)))
                {
                    cn.Open();
                    using (var sqlCmd = new SqlCommand("CREATE DATABASE " + DatabaseActions.QuoteName(databaseConfiguration.DatabaseName), cn))
                    {
                        sqlCmd.ExecuteNonQuery();
                    }
                    cn.Close();
                }

                string script;
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(DatabaseScriptResource))
                using (var reader = new StreamReader(stream))
                {
                    script = reader.ReadToEnd();
                }

                // SMO runs the script batch by batch, splitting it on its GO separators.
                var connection = databaseConfiguration.IsSqlAuthentication
                    ? new ServerConnection(databaseConfiguration.ServerInstance, databaseConfiguration.SqlUsername,
                        databaseConfiguration.SqlPassword)
                    : new ServerConnection(databaseConfiguration.ServerInstance);
                connection.DatabaseName = databaseConfiguration.DatabaseName;
                connection.ExecuteNonQuery(script);
                connection.Disconnect();

                result = InitaliseApplicationSettings(MakeConnectionString(databaseConfiguration));
            }
            catch (Exception ex)
            {
                ReportError("Database Creation Error", ex);
                result = false;
            }

            if (DatabaseCompleteResult != null)
                DatabaseCompleteResult(result, EventArgs.Empty);
        }

        /// <summary>
        /// Stores the master password, encrypted the same way PasswordPrompt hands it back, in the
        /// configured database.
        /// </summary>
        public void SetMasterPassword(string masterPassword)
        {
            try
            {
                AFWideSettings.SaveDatabaseConfigurationItem("masterpassword", new PasswordActions().EncryptPassword(masterPassword));
            }
            catch (Exception ex)
            {
                ReportError("Master Password Error", ex);
            }
        }

        /// <summary>
        /// The details' connection string with the master database as its catalog, for the
        /// server-wide checks made before the JalnoVio database exists.
        /// </summary>
        private string MakeServerConnectionString(DatabaseConfigurationItems databaseConfiguration)
        {
            return new SqlConnectionStringBuilder(MakeConnectionString(databaseConfiguration)) { InitialCatalog = "master" }.ConnectionString;
        }

        /// <summary>
        /// Shows the error to the user and writes it to the application event log. Only this
        /// method names WPF types, so the methods above also load where there is no WPF.
        /// </summary>
        private static void ReportError(string title, Exception ex)
        {
            var message = ex.Message + (ex.InnerException != null ? "\n\n" + ex.InnerException.Message : string.Empty);
            MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Hand);
            try
            {
                AFWideSettings.WriteErrorEventToApplicationLog(title + "\n\n" + message);
            }
            catch (Exception)
            {
                // Registering the event source needs administrative rights; the user has been
                // shown the error already.
            }
        }
    }
}
