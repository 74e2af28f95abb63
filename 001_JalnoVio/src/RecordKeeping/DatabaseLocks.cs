/*
 * Keeps record-level edit locks as rows in a Locks table, keyed by table, record and user.
 * TestForLock looks for an existing row and, if there is none and it is asked to, calls LockRecord
 * to insert one. UnlockRecord deletes the rows afterwards. Each method opens its own connection
 * from the shared connection string and reports any exception through the general error message
 * instead of throwing it.
 */
using System;
using System.Data.SqlClient;
using System.Windows;
using Xceed.Wpf.Toolkit;
using JalnoVio.Globals;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace JalnoVio.RecordKeeping
{
    /// <summary>
    /// Carries the table, record and user for one lock; the static methods read these properties to
    /// fill their SQL parameters.
    /// </summary>
    internal class DatabaseLocks
    {
        public enum AfTables
        {
            Users,
            PermissionGroups,
            Assets,
            Locations,
            Infrastucture,
            Groups
        }

        /// <summary>
        /// Backing int for Table; the property casts between it and AfTables.
        /// </summary>
        private int _table;

        public int Record { get; set; }

        public int User { get; set; }

        public DateTime Timestamp { get; private set; }

        public AfTables Table
        {
            get { return (AfTables)_table; }
            set { _table = (int)value; }
        }

        /// <summary>
        /// Inserts one lock row stamped with the local time. It does not check for an existing lock
        /// itself; TestForLock does that before calling it.
        /// </summary>
        internal static void LockRecord(DatabaseLocks lockData)
        {
            try
            {
                using (var sqlCommandConnection = new SqlConnection(AFWideSettings.SqlConnectionString))
                {
                    sqlCommandConnection.Open();
                    using (var sqlCommand = new SqlCommand("insert into Locks (tabletolock, recordtolock, lockedbyuser, dateoflock) values (@tabletolock, @recordtolock, @lockedbyuser, @dateoflock)", sqlCommandConnection))
                    {
                        sqlCommand.Parameters.AddWithValue("tabletolock", lockData.Table);
                        sqlCommand.Parameters.AddWithValue("recordtolock", lockData.Record);
                        sqlCommand.Parameters.AddWithValue("lockedbyuser", lockData.User);
                        sqlCommand.Parameters.AddWithValue("dateoflock", DateTime.Now);

                        sqlCommand.ExecuteNonQuery();
                    }
                    sqlCommandConnection.Close();
                }
            }
            catch (Exception ex)
            {
                AFWideSettings.GeneralErrorMessage(ex.Message);
            }
        }

        /// <summary>
        /// Matches on table and user only, so it removes every lock that user holds in that table,
        /// whatever Record is set to.
        /// </summary>
        internal static void UnlockRecord(DatabaseLocks lockData)
        {
            try
            {
                using (var sqlCommandConnection = new SqlConnection(AFWideSettings.SqlConnectionString))
                {
                    sqlCommandConnection.Open();
                    using (var sqlCommand = new SqlCommand("delete from Locks where tabletolock = @tabletolock and lockedbyuser = @lockedbyuser", sqlCommandConnection))
                    {
                        sqlCommand.Parameters.AddWithValue("tabletolock", lockData.Table);
                        sqlCommand.Parameters.AddWithValue("lockedbyuser", lockData.User);

                        sqlCommand.ExecuteNonQuery();
                    }
                    sqlCommandConnection.Close();
                }
            }
            catch (Exception ex)
            {
                AFWideSettings.GeneralErrorMessage(ex.Message);
            }
        }

        /// <summary>
        /// Returns true only when a lock row exists for this table and record, even when that lock
        /// belongs to the same user. With no row and lockRecord true, it inserts a lock and returns
        /// false, so the caller may edit. An exception is reported and yields false.
        /// </summary>
        internal static bool TestForLock(DatabaseLocks lockData, bool lockRecord, bool notifyUser)
        {
            try
            {
                using (var sqlCommandConnection = new SqlConnection(AFWideSettings.SqlConnectionString))
                {
                    sqlCommandConnection.Open();
                    using (var sqlCommand = new SqlCommand("select lockedbyuser, dateoflock from Locks where tabletolock = @tabletolock and recordtolock = @recordtolock", sqlCommandConnection))
                    {
                        sqlCommand.Parameters.AddWithValue("tabletolock", lockData.Table);
                        sqlCommand.Parameters.AddWithValue("recordtolock", lockData.Record);

                        SqlDataReader reader = sqlCommand.ExecuteReader();
                        // Moves to the first matching row; HasRows then tells whether any lock
                        // exists, and GetInt32(0) reads the holder's user id from that row.
                        reader.Read();

                        if (reader.HasRows)
                        {
                            // The message is shown only when notifyUser is set.
                            if (notifyUser) MessageBox.Show("Record already locked by user " + reader.GetInt32(0) + "\nThis record cannot be edited until the current user has closed it", "Database Lock", MessageBoxButton.OK, MessageBoxImage.Information);
                            return true;
                        }
                    }
                }

                // Reached only when no lock row was found, because a found row returns true above.
                if (lockRecord) LockRecord(lockData);
            }
            catch (Exception ex)
            {
                AFWideSettings.GeneralErrorMessage(ex.Message);
            }

            return false;
        }
    }
}
