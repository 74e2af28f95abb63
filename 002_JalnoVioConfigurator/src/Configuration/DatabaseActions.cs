/*
 * Backs up, verifies, drops and restores the configured SQL Server database, and lists the backup
 * files on the server, using SMO and plain SqlClient commands. Each operation reads the current
 * settings from DatabaseConfiguration and picks SQL or Windows authentication from
 * IsSqlAuthentication. Results and errors go to subscribers through the events declared here.
 * Backup runs asynchronously and posts its results to the WPF dispatcher, while restore runs
 * synchronously and raises its events on the calling thread. Backup file names written by
 * BackupDatabase follow the "af-timestamp-..." pattern that QueryBackupFilesOnServer parses.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using JalnoVio.Globals;
using Xceed.Wpf.Toolkit;
using System.Data.SqlClient;
using System.Windows.Threading;

namespace JalnoVioConfigurator.Configuration
{
    class DatabaseActions
    {

        /// <summary>
        /// Backup events are raised through Application.Current.Dispatcher, so handlers run on the
        /// UI thread.
        /// </summary>
        public delegate void BackupDatabaseResult(ServerMessageEventArgs result, EventArgs e);
        public event BackupDatabaseResult backupDatabaseResult;

        public delegate void BackupDatabaseServerError(string resultMessage, EventArgs e);
        public event BackupDatabaseServerError backupDatabaseServerError;

        /// <summary>
        /// Restore events are raised directly on the thread that called RestoreDatabase.
        /// </summary>
        public delegate void RestoreDatabaseServerError(string error, EventArgs e);
        public event RestoreDatabaseServerError restoreDatabaseServerError;

        public delegate void RestoreDatabaseServerResult(ServerMessageEventArgs result, EventArgs e);
        public event RestoreDatabaseServerResult restoreDatabaseServerResult;


        /// <summary>
        /// Carry out server backup
        /// </summary>
        internal void BackupDatabase()
        {
            // SMO needs the BatchParser assembly. If it is missing from the global assembly cache,
            // the backup stops before any connection is attempted.
            if (!AssemblyExists.AssemblyExist("Microsoft.SqlServer.BatchParser"))
            {
                AFWideSettings.WriteErrorEventToApplicationLog("Unable to backup database due to missing components\n\nSQLSysClrTypes required\nSharedManagementObjects required\n\nPlease review the installation & configuration documents");
                // Raised synchronously here with null arguments, unlike the dispatcher-posted
                // errors in the catch block.
                backupDatabaseServerError.Invoke("Unable to backup database due to missing components",null);
                return;
            }

            var databaseSettings = new DatabaseConfiguration().GetDatabaseConfiguration();
            try
            {
                // A connection built from the instance alone uses Windows authentication.
                var connection = databaseSettings.IsSqlAuthentication
                    ? new ServerConnection(databaseSettings.ServerInstance, databaseSettings.SqlUsername,
                        databaseSettings.SqlPassword)
                    : new ServerConnection(databaseSettings.ServerInstance);

                var server = new Server(connection);
                // Full database backup of the configured database name.
                var backup = new Backup {Action = BackupActionType.Database, Database = databaseSettings.DatabaseName};
                backup.Complete += Backup_Complete;
                // The connection is closed once the backup has finished, not while it runs.
                backup.Complete += (completeSender, completeArgs) => connection.Disconnect();
                // The name is "af-" plus the cleaned timestamp plus "-JalnoVioBackup.bak".
                // QueryBackupFilesOnServer splits on '-' and reads the timestamp as field 1, so
                // the cleaned timestamp must contain no '-'.
                var backupFileName = server.BackupDirectory + "\\af-" + AFWideSettings.RemoveSpecialCharacters(DateTime.Now.ToString("dd MM yyyy HH:mm:ss")) + "-JalnoVioBackup.bak" ;

                var device = new BackupDeviceItem(backupFileName, DeviceType.File);
                backup.Devices.Add(device);
                // The backup is started asynchronously, so the catch below only sees failures in
                // setup and in starting it.
                backup.SqlBackupAsync(server);

            }
            catch (Exception ex)
            {
                // The message joins the outer and inner texts with a blank line, for example
                // "Backup failed\n\nAccess denied". If nobody subscribes, nothing is reported.
                if (backupDatabaseServerError != null) Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action) (
                    () => { backupDatabaseServerError.Invoke(ex.Message + (ex.InnerException != null ? "\n\n" + ex.InnerException.Message : string.Empty), EventArgs.Empty); }));

            }
        }

        void Backup_Complete(object sender, Microsoft.SqlServer.Management.Common.ServerMessageEventArgs e)
        {
            // Forwards SMO's completion message to subscribers on the UI thread.
            if (backupDatabaseResult != null) Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action) (
               () => { backupDatabaseResult.Invoke(e, EventArgs.Empty); }));
        }

        /// <summary>
        /// Carry out server restore
        /// </summary>
        internal void RestoreDatabase(string databaseFile)
        {

            var databaseSettings = new DatabaseConfiguration().GetDatabaseConfiguration();
            
            if (!AssemblyExists.AssemblyExist("Microsoft.SqlServer.BatchParser"))
            {
                AFWideSettings.WriteErrorEventToApplicationLog("Unable to restore database due to missing components\n\nSQLSysClrTypes required\nSharedManagementObjects required\n\nPlease review the installation & configuration documents");
                restoreDatabaseServerError.Invoke("Unable to restore database due to missing components", null);
                return;
            }

            try
            {
                var connection = databaseSettings.IsSqlAuthentication
                    ? new ServerConnection(databaseSettings.ServerInstance, databaseSettings.SqlUsername,
                        databaseSettings.SqlPassword)
                    : new ServerConnection(databaseSettings.ServerInstance);


                // The backup file is checked before anything is changed, so an unreadable or corrupt
                // file stops the restore while the database is still in place.
                var verify = new Restore();
                verify.Devices.AddDevice(databaseFile, DeviceType.File);
                // The verify uses its own Server object on the same ServerConnection. A false
                // result passes SMO's error text straight to subscribers.
                if (!verify.SqlVerify(new Server(connection), out var verifyError))
                {
                    restoreDatabaseServerError(verifyError, EventArgs.Empty);
                    return;
                }

                // Uses a separate ADO.NET connection, built from the same settings, for the ALTER
                // and DROP statements.
                using (var cn = new SqlConnection(new DatabaseConfiguration().MakeConnectionString(databaseSettings)))
                {
                    cn.Open();


                    // RESTRICTED_USER and then SINGLE_USER, each with ROLLBACK IMMEDIATE, roll
                    // back and disconnect other sessions so the DROP is not blocked by open
                    // connections.
                    using (var sqlCmd = new SqlCommand("ALTER DATABASE " + QuoteName(databaseSettings.DatabaseName) + " SET RESTRICTED_USER WITH ROLLBACK IMMEDIATE", cn))
                    {
                        sqlCmd.ExecuteNonQuery();
                    }

                    using (var sqlCmd = new SqlCommand("ALTER DATABASE " + QuoteName(databaseSettings.DatabaseName) + " SET SINGLE_USER WITH ROLLBACK IMMEDIATE", cn))
                    {
                        sqlCmd.ExecuteNonQuery();
                    }

                    // Moves this session out of the database it is about to drop.
                    using (var sqlCmd = new SqlCommand("USE tempdb", cn))
                    {
                        sqlCmd.ExecuteNonQuery();
                    }

                    // The database is dropped before the restore begins. If the restore of the
                    // verified file then fails, the database stays gone.
                    using (var sqlCmd = new SqlCommand("DROP DATABASE " + QuoteName(databaseSettings.DatabaseName), cn))
                    {
                        sqlCmd.ExecuteNonQuery();
                    }

                    cn.Close();
                }


                var server = new Server(connection);


                // The restore recreates the database under the same name from the chosen file.
                var restore = new Restore { Database = databaseSettings.DatabaseName, Action = RestoreActionType.Database };

                restore.Devices.AddDevice(databaseFile, DeviceType.File);

                // Lets SMO write the database even if one with this name exists.
                restore.ReplaceDatabase = true;
                restore.Complete += Restore_Complete;

                // SqlRestore blocks until the restore ends, and Restore_Complete is raised from
                // inside it.
                restore.SqlRestore(server);

            }
            catch (Exception ex)
            {
                // Prefers the inner exception's text, which usually holds the server's own
                // message.
                restoreDatabaseServerError(ex.InnerException != null ? ex.InnerException.Message : ex.Message, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Bracket-quotes an identifier for the concatenated SQL, doubling each ']'. For example,
        /// "my]db" becomes "[my]]db]", and null becomes "[]".
        /// </summary>
        internal static string QuoteName(string name)
        {
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }

        void Restore_Complete(object sender, Microsoft.SqlServer.Management.Common.ServerMessageEventArgs e)
        {
           restoreDatabaseServerResult.Invoke(e, EventArgs.Empty);
           
        }


        /// <summary>
        /// Lists the server backup folder and returns only names starting with "af-", each paired
        /// with a display timestamp. Errors are shown in a message box instead of being thrown, so
        /// the result may be empty.
        /// </summary>
        internal List<RestorationFiles> QueryBackupFilesOnServer()
        {

            string backupDirectory = null;
            var backupFiles = new List<string>();

            var databaseSettings = new DatabaseConfiguration().GetDatabaseConfiguration();
            ServerConnection connection;
            Server server;
            try
            {
                connection = databaseSettings.IsSqlAuthentication
                    ? new ServerConnection(databaseSettings.ServerInstance, databaseSettings.SqlUsername,
                        databaseSettings.SqlPassword)
                    : new ServerConnection(databaseSettings.ServerInstance);

                server = new Server(connection);
                // If this fails, backupDirectory stays null, and the xp_dirtree call below is
                // sent a null path.
                backupDirectory = server.BackupDirectory;

            }
            catch (Exception ex)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show(ex.Message);
            }

            try
            {
                using (var cn = new SqlConnection(new DatabaseConfiguration().MakeConnectionString(databaseSettings)))
                {
                    cn.Open();
                    // xp_dirtree with depth 1 and file flag 1 lists the entries directly inside
                    // the folder, with the name in column 0.
                    using (
                        var sqlCmd = new SqlCommand(" exec xp_dirtree @serverbackups, 1, 1",
                           cn))
                    {
                        sqlCmd.Parameters.AddWithValue("serverbackups", backupDirectory);
                        SqlDataReader reader = sqlCmd.ExecuteReader();

                        while (reader.Read())
                        {
                            backupFiles.Add(reader[0].ToString());
                        }

                    }
                    cn.Close();
                }
            }
            catch (Exception ex)
            {
                // After a failure, parsing still runs over any names read before it.
                Xceed.Wpf.Toolkit.MessageBox.Show(ex.Message + " " + (ex.InnerException != null ? ex.InnerException.Message : string.Empty));
            }


            var results = new List<RestorationFiles>();

            foreach (var file in backupFiles)
            {
                var record = new RestorationFiles();
                // Names without the "af-" prefix are skipped, so backups made by other tools do
                // not appear.
                if (file.StartsWith("af-"))
                {
                    record.FileName = file;
                    var splitDateTimeStamp = file.Split('-');
                    // Field 1 must hold at least 12 digits in ddMMyyyyHHmm order. For example,
                    // "af-DDMMYYYYhhmmss-JalnoVioBackup.bak" shows as "DD/MM/YYYY hh:mm", and
                    // seconds are dropped. Shorter fields throw.
                    record.TimeStamp = splitDateTimeStamp[1].Substring(0, 2) + '/' + splitDateTimeStamp[1].Substring(2, 2) + '/' + splitDateTimeStamp[1].Substring(4, 4) + ' ' + splitDateTimeStamp[1].Substring(8, 2) + ':' + splitDateTimeStamp[1].Substring(10, 2);
                    results.Add(record);
                }
            }
            return results;
        }
    }

    /// <summary>
    /// One grid row: the file name that is passed to RestoreDatabase and its formatted creation
    /// time.
    /// </summary>
    public class RestorationFiles
    {
        public string FileName { get; set; }
        public string TimeStamp { get; set; }
    }
}
