/*
 * User is both the record for one row of the Users table and the object that reads and writes that
 * table. AuthenticateUser and CollectOneUser fill the current instance's properties from a row and
 * then return a new User copied from them, so the caller gets a fresh object while the instance
 * keeps the last row read. Once a row is loaded, its permission group id goes to
 * Permission.CollectPermissionTableOneUser, and the resulting rows are what
 * Menu.CalculateMenuAccessForUser matches menu items against. Saves, deletes and logons are
 * followed by UserActions calls that write audit rows tagged with the acting user's id. An Id of
 * -1 means new, missing or rejected, and -2 means authentication hit a database error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using JalnoVio.Globals;
using JalnoVio.RecordKeeping;

namespace JalnoVio.Authentication
{
    /// <summary>
    /// The user class contains properties for a user in the system
    /// The user also extracts details about the users permission group, and groups
    /// groups are used so JalnoVio can be used as a database for multiple companies
    /// and if a company grouping is applied to the user they cannot see other companies
    /// data
    /// </summary>
    public class User
    {
        /// <summary>
        /// SaveOneUser inserts when this is -1 and updates otherwise; AuthenticateUser and
        /// CollectOneUser return -1 for "no such user", and AuthenticateUser returns -2 when an
        /// exception was caught.
        /// </summary>
        public int Id { get; set; }
        public string Username { get; set; }
        /// <summary>
        /// AuthenticateUser expects plain text here and hashes it before querying; CollectOneUser
        /// fills it with the stored column value, and SaveOneUser writes whatever it holds
        /// unchanged.
        /// </summary>
        public string Password { get; set; }
        public string FullName { get; set; }
        /// <summary>
        /// Id of a row in PermissionGroups; readers set -1 when the column is null, which matches
        /// no group and so yields an empty permission list.
        /// </summary>
        public int PermissionGroup { get; set; }
        /// <summary>
        /// A null column becomes 1 January 1900 in AuthenticateUser but 1 January 2000 in
        /// CollectOneUser and CollectAllUsers.
        /// </summary>
        public DateTime DateCreated { get; set; }
        public DateTime LastLogon { get; set; }
        public bool Enabled { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// Stored in the locktogroup column; -1 is the "No Lock" entry added by PopulateGroups, and
        /// -2 marks a null column when read back.
        /// </summary>
        public int GroupLock { get; set; }
        /// <summary>
        /// Filled only by AuthenticateUser and CollectOneUser; CollectAllUsers leaves it null.
        /// </summary>
        public List<PermissionTable> PermissionTable { get; set; }


        /// <summary>
        /// Here the user is presented for authentication
        /// the details are checked against the database to see if there
        /// is a match
        /// </summary>
        /// <param name="userDetails"></param>
        internal User AuthenticateUser(User userDetails)
        {
            // Blank input is rejected before any database contact, with the same -1 result as a
            // wrong password.
            if (string.IsNullOrWhiteSpace(userDetails.Username) || string.IsNullOrWhiteSpace(userDetails.Password))
                return new User() {Id = -1};
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(AFWideSettings.SqlConnectionString))
                {
                    sqlConnection.Open();

                    // Matching on enabled = 1 means a disabled account fails exactly like a wrong
                    // password, with no separate result.
                    using (SqlCommand sqlCommand = new SqlCommand(
                        "Select id, username, fullname, permissiongroup, datecreated, lastlogon, enabled, email, locktogroup " +
                        "from Users where username = @Username AND password = @Password AND enabled = 1", sqlConnection))
                    {
                        sqlCommand.Parameters.Add(new SqlParameter("Username", userDetails.Username));
                        // The stored password column must hold the same form EncryptPassword
                        // produces: an MD5 digest written by BitConverter.ToString as 16 uppercase
                        // hex pairs joined by dashes, 47 characters in all.
                        sqlCommand.Parameters.Add(new SqlParameter("Password", new PasswordActions().EncryptPassword(userDetails.Password)));

                        SqlDataReader reader = sqlCommand.ExecuteReader();

                        // HasRows reports whether the result set has any rows regardless of this
                        // Read, so the order works; if several rows match, only the first is used.
                        reader.Read();

                        if (!reader.HasRows)
                            return new User() {Id = -1};

                        // There is one user with that combination
                        this.Id = (reader.IsDBNull(0)) ? -1 : reader.GetInt32(0);
                        this.Username = (reader.IsDBNull(1)) ? null : reader.GetString(1);
                        this.FullName = (reader.IsDBNull(2)) ? null : reader.GetString(2);
                        this.PermissionGroup = (reader.IsDBNull(3)) ? -1 : reader.GetInt32(3);
                        // Parsing "01/01/1900" gives 1 January under either day-first or
                        // month-first culture settings, since day and month are equal.
                        this.DateCreated = (reader.IsDBNull(4)) ? DateTime.Parse("01/01/1900 00:00:00") : reader.GetDateTime(4);
                        this.LastLogon = (reader.IsDBNull(5)) ? DateTime.Parse("01/01/1900 00:00:00") : reader.GetDateTime(5);
                        this.Enabled = (reader.IsDBNull(6)) ? false : reader.GetBoolean(6);
                        this.Email = (reader.IsDBNull(7)) ? null : reader.GetString(7);
                        // -2 keeps a null lock distinct from -1, which PopulateGroups uses for "No
                        // Lock".
                        this.GroupLock = (reader.IsDBNull(8)) ? -2 : reader.GetInt32(8);
                    }

                    sqlConnection.Close();
                }
            }
            catch (Exception ex)
            {
                // Rejection is reported by the returned Id rather than by throwing.
                AFWideSettings.GeneralErrorMessage(ex.Message);
                // -2 lets the caller tell a database failure apart from the -1 of bad credentials.
                return new User() { Id = -2 };
            }

            // A row whose id was null (read as -1) or zero is treated as a failed login even
            // though the credentials matched.
            if (this.Id <= 0)
            {
                return new User() { Id = -1 };
            }

            // The user is authenticated so lets record that they have logged on
            // and get their permissions
            Permission permission = new Permission();
            // CollectPermissionTableOneUser loads every group through CollectAll, and each group's
            // PermissionLinkList setter runs one query per comma-separated item, so logon cost
            // grows with the number of groups and their items.
            this.PermissionTable = permission.CollectPermissionTableOneUser(this.PermissionGroup);

            // Only Id and Username are passed because RecordUserLogon's update matches on exactly
            // those two values.
            RecordUserLogon(
                new User()
                {
                    Id = this.Id,
                    Username = this.Username
                }
            );

            // Send back to the calling GUI the user data and list of permissions 
            return new User()
            {
                Id = this.Id,
                Username = this.Username,
                FullName = this.FullName,
                PermissionGroup = this.PermissionGroup,
                DateCreated = this.DateCreated,
                LastLogon = this.LastLogon,
                Enabled = this.Enabled,
                PermissionTable = this.PermissionTable,
                GroupLock = this.GroupLock
            };
        }


        /// <summary>
        /// Updates a user records log on date
        /// </summary>
        /// <param name="userDetails"></param>
        private void RecordUserLogon(User userDetails)
        {
            // Both checks return before the update and before the history row, so nothing is
            // recorded for an empty or -1 user.
            if (userDetails.Id == -1 || string.IsNullOrWhiteSpace(userDetails.Username))
                return;

            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(AFWideSettings.SqlConnectionString))
                {
                    sqlConnection.Open();

                    // Requiring both id and username means a mismatched pair updates no row,
                    // without raising an error.
                    using (SqlCommand sqlCommand = new SqlCommand(
                        "update Users set " +
                        "lastlogon = @datenow " +
                        "where id = @id " +
                        "AND username = @username", sqlConnection))
                    {
                        // The timestamp comes from this machine's clock, not the database
                        // server's.
                        sqlCommand.Parameters.Add(new SqlParameter("@datenow", DateTime.Now));
                        sqlCommand.Parameters.Add(new SqlParameter("@id", userDetails.Id));
                        sqlCommand.Parameters.Add(new SqlParameter("@username", userDetails.Username));
                        // ExecuteNonQuery's affected-row count is ignored, so zero updated rows
                        // goes unnoticed.
                        sqlCommand.ExecuteNonQuery();
                    }

                    sqlConnection.Close();
                }
            }
            catch (Exception ex)
            {
                AFWideSettings.GeneralErrorMessage(ex.Message);
            }

            // This runs after the catch, so "Logged In" is written to HistoryTrace even when the
            // lastlogon update failed; AuthenticateUser only calls this for ids above zero, so the
            // AfUser == 0 check in RecordUserHistoryAction does not fire here.
            UserActions.RecordUserHistoryAction(
                new UserActions() { AfUser = userDetails.Id, RecordedAction = "Logged In" }
            );
        }


        /// <summary>
        /// This method exists so the program can be used by all users to update
        /// their own details
        /// </summary>
        /// <param name="userDetails"></param>
        /// <returns></returns>
        internal User CollectOneUser(User userDetails)
        {
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(AFWideSettings.SqlConnectionString))
                {
                    sqlConnection.Open();

                    // Unlike the other reads, this one also selects the password column.
                    using (SqlCommand sqlCommand = new SqlCommand(
                        "Select id, username, fullname, permissiongroup, datecreated, lastlogon, enabled, email, password, locktogroup " +
                        "from Users where id = @id", sqlConnection))
                    {
                        sqlCommand.Parameters.Add(new SqlParameter("id", userDetails.Id));

                        SqlDataReader reader = sqlCommand.ExecuteReader();

                        reader.Read();

                        // An unknown id returns -1 here, before the permission lookup below.
                        if (!reader.HasRows)
                            return new User() {Id = -1};

                        this.Id = (reader.IsDBNull(0)) ? -1 : reader.GetInt32(0);
                        this.Username = (reader.IsDBNull(1)) ? null : reader.GetString(1);
                        this.FullName = (reader.IsDBNull(2)) ? null : reader.GetString(2);
                        this.PermissionGroup = (reader.IsDBNull(3)) ? -1 : reader.GetInt32(3);
                        this.DateCreated = (reader.IsDBNull(4)) ? DateTime.Parse("01/01/2000 00:00:00") : reader.GetDateTime(4);
                        this.LastLogon = (reader.IsDBNull(5)) ? DateTime.Parse("01/01/2000 00:00:00") : reader.GetDateTime(5);
                        this.Enabled = (reader.IsDBNull(6)) ? false : reader.GetBoolean(6);
                        this.Email = (reader.IsDBNull(7)) ? null : reader.GetString(7);
                        // Because the stored value is carried back, passing this object straight
                        // to SaveOneUser writes the same password value again.
                        this.Password = (reader.IsDBNull(8)) ? null : reader.GetString(8);
                        this.GroupLock = (reader.IsDBNull(9)) ? -2 : reader.GetInt32(9);
                    }

                    sqlConnection.Close();
                }
            }
            catch (Exception ex)
            {
                // No return follows, so after an error the method continues with whatever the
                // instance already held and still looks up permissions.
                AFWideSettings.GeneralErrorMessage(ex.Message);
            }

            Permission permission = new Permission();
            // A PermissionGroup of -1 or any id not in PermissionGroups gives an empty list rather
            // than null.
            this.PermissionTable = permission.CollectPermissionTableOneUser(this.PermissionGroup);

            return new User()
            {
                Id = this.Id,
                Username = this.Username,
                Password = this.Password,
                FullName = this.FullName,
                PermissionGroup = this.PermissionGroup,
                DateCreated = this.DateCreated,
                LastLogon = this.LastLogon,
                Enabled = this.Enabled,
                Email = this.Email,
                GroupLock = this.GroupLock,
                PermissionTable = this.PermissionTable
            };
        }

        /// <summary>
        /// Save a user passed in to the database
        /// </summary>
        /// <param name="userDetails"></param>
        internal void SaveOneUser(User userDetails, int loggedInUserId)
        {
            // Both query text and the audit change type depend only on whether userDetails.Id is
            // -1.
            string query;
            string actionType;

            // This is in the create routine
            if (userDetails.Id == -1)
            {
                // datecreated and lastlogon are not supplied, so their values on a new row are
                // left to the database; SELECT SCOPE_IDENTITY() makes ExecuteScalar return the new
                // row's id.
                query = "Insert into Users (" +
                    "username, password, fullname, permissiongroup, enabled, email, locktogroup) " +
                    "values (@username,@password,@fullname,@permissiongroup,@enabled,@email,@locktogroup); SELECT SCOPE_IDENTITY()";

                actionType = "Insert";
            }
            else
            {
                // Every editable column, password included, is overwritten, so the caller must
                // supply the current value of any field it does not mean to change.
                query = 
                    "Update Users set " +
                    " username = @username, " +
                    "password = @password, " +
                    "fullname = @fullname, " +
                    "permissiongroup = @permissiongroup, " +
                    "enabled = @enabled, " +
                    "email = @email, " +
                    "locktogroup = @locktogroup " +
                    "where id = @id";

                // The update returns no result set, so ExecuteScalar yields null and the audit
                // record uses the existing Id instead.
                actionType = "Update";
            }

            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(AFWideSettings.SqlConnectionString))
                {
                    sqlConnection.Open();

                    using (SqlCommand sqlCommand = new SqlCommand(
                        query, sqlConnection))
                    {
                        // A null property produces a parameter with no value, which makes the
                        // command fail; that lands in the catch below.
                        sqlCommand.Parameters.Add(new SqlParameter("username", userDetails.Username));
                        sqlCommand.Parameters.Add(new SqlParameter("password", userDetails.Password));
                        sqlCommand.Parameters.Add(new SqlParameter("fullname", userDetails.FullName));
                        sqlCommand.Parameters.Add(new SqlParameter("permissiongroup", userDetails.PermissionGroup));
                        sqlCommand.Parameters.Add(new SqlParameter("enabled", userDetails.Enabled));
                        sqlCommand.Parameters.Add(new SqlParameter("email", userDetails.Email));
                        // The id parameter is added for both queries; the insert text never
                        // references it.
                        sqlCommand.Parameters.Add(new SqlParameter("id", userDetails.Id));
                        sqlCommand.Parameters.AddWithValue("locktogroup", userDetails.GroupLock);

                        // On insert the new user's id comes back, and the audit record takes it.
                        object newId = sqlCommand.ExecuteScalar();

                        // AfRecordId is the existing Id on update, or the SCOPE_IDENTITY value
                        // converted to int on insert; NewData lists the saved fields but leaves
                        // out the password.
                        UserActions.RecordDatabaseContact(new UserActions()
                        {
                            AfTable = "Users",
                            AfUser = loggedInUserId,
                            AfRecordId = userDetails.Id != -1 ? userDetails.Id : Convert.ToInt32(newId),
                            ChangeType = actionType,
                            NewData = userDetails.Username + " " +
                            userDetails.FullName + " " +
                            userDetails.PermissionGroup + " " +
                            userDetails.Enabled + " " +
                            userDetails.Email + " " +
                            userDetails.GroupLock
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed save is only reported; the caller receives no signal, and no audit row
                // is written because the audit call sits inside the try.
                AFWideSettings.GeneralErrorMessage(ex.Message);
            }
        }


        /// <summary>
        /// This method deletes a user from the database
        /// but first a check takes place to see that there will still be 
        /// one user in the database - if there is not a message is shown to the user
        /// and nothing happens - this prevents someone getting locked out of the software
        /// forever...
        /// </summary>
        /// <param name="user"></param>
        internal void DeleteOneUser(User user, int loggedInUserId)
        {
            // This count runs outside any try block, so a connection or query failure here reaches
            // the caller as an exception.
            int userCount = 0;

            using (SqlConnection sqlConnection = new SqlConnection(AFWideSettings.SqlConnectionString))
            {
                using (SqlCommand sqlCommand = new SqlCommand(
                    "SELECT COUNT(*) from Users", sqlConnection))
                {
                    sqlConnection.Open();

                    SqlDataReader reader = sqlCommand.ExecuteReader();
                    reader.Read();

                    // COUNT(*) returns int, matching GetInt32; the count includes disabled users.
                    userCount = (reader.IsDBNull(0)) ? 0 : reader.GetInt32(0);

                    sqlConnection.Close();
                }
            }

            // Only a count of exactly one blocks the delete; with two users either may go,
            // including the one currently logged in.
            if (userCount == 1)
            {
                // The warning comes from the Xceed WPF toolkit message box, and the method then
                // returns without any audit row.
                Xceed.Wpf.Toolkit.MessageBox.Show("You cannot delete the last user, ensure you always " +
                    "have one user in the database", "Delete Error", System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Warning);

                return;
            }

            // OK go ahead and delete the record
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(AFWideSettings.SqlConnectionString))
                {
                    sqlConnection.Open();

                    using (SqlCommand sqlCommand = new SqlCommand(
                        "DELETE from Users where id = @id", sqlConnection))
                    {
                        // A user.Id that matches no row deletes nothing and raises no error, yet
                        // the audit rows below are still written.
                        sqlCommand.Parameters.AddWithValue("@id", user.Id);

                        sqlCommand.ExecuteNonQuery();
                    }

                    sqlConnection.Close();
                }
            }
            catch (Exception ex)
            {
                AFWideSettings.GeneralErrorMessage(ex.Message);
            }

            // One UserActions object feeds both audit calls: RecordedAction goes to HistoryTrace,
            // and the table, record id and change type go to DataActions.
            UserActions userActions = new UserActions()
            {
                AfRecordId = user.Id,
                AfTable = "Users",
                AfUser = loggedInUserId,
                ChangeType = "Delete",
                RecordedAction = "User " + user.Id + " was deleted from the user table"
            };

            // These run after the catch, so a failed delete is still recorded;
            // RecordUserHistoryAction throws if loggedInUserId is 0, and that exception is not
            // caught here.
            UserActions.RecordUserHistoryAction(userActions);
            UserActions.RecordDatabaseContact(userActions);
        }

        /// <summary>
        /// This method exists to populate the users grid view
        /// </summary>
        /// <returns></returns>
        internal List<User> CollectAllUsers()
        {
            List<User> users = new List<User>();

            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(AFWideSettings.SqlConnectionString))
                {
                    sqlConnection.Open();

                    // password and locktogroup are not selected, so each listed user has a null
                    // Password, a GroupLock of 0 and a null PermissionTable.
                    using (SqlCommand sqlCommand = new SqlCommand(
                        "Select id, username, fullname, permissiongroup, datecreated, lastlogon, enabled, email " +
                        "from Users",
                        sqlConnection))
                    {
                        SqlDataReader reader = sqlCommand.ExecuteReader();

                        // With no rows the list is returned empty; after an exception it holds
                        // whatever rows were read before the failure.
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                users.Add(
                                    new User()
                                    {
                                        Id = (reader.IsDBNull(0)) ? -1 : reader.GetInt32(0),
                                        Username = (reader.IsDBNull(1)) ? null : reader.GetString(1),
                                        FullName = (reader.IsDBNull(2)) ? null : reader.GetString(2),
                                        PermissionGroup = (reader.IsDBNull(3)) ? -1 : reader.GetInt32(3),
                                        DateCreated = (reader.IsDBNull(4)) ? DateTime.Parse("01/01/2000 00:00:00") : reader.GetDateTime(4),
                                        LastLogon = (reader.IsDBNull(5)) ? DateTime.Parse("01/01/2000 00:00:00") : reader.GetDateTime(5),
                                        Enabled = (reader.IsDBNull(6)) ? false : reader.GetBoolean(6),
                                        Email = (reader.IsDBNull(7)) ? null : reader.GetString(7)
                                    }
                                );
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AFWideSettings.GeneralErrorMessage(ex.Message);
            }

            return users;
        }

        /// <summary>
        /// This method populates the company group dropdown box on the user maintenance 
        /// model
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, string> PopulateGroups()
        {
            // The group ids and names come from AssetProcessing.Data.GetGroups; the entry added
            // below goes into that same dictionary.
            Dictionary<int, string> groups = new AssetProcessing.Data().GetGroups();

            // -1 is for no lock at all so the user can see all aspects of the software
            // use with caution...
            groups.Add(-1, "No Lock");

            // Dictionary.Add throws ArgumentException if GetGroups already returned a key of -1.
            return groups;
        }
    }
}
