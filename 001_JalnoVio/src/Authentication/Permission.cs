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
    /// This class deals with permission groups in the database
    /// these can be attached to a user and determine what menu items
    /// they can see and what menu items they can interact with
    /// 
    /// There are many methods in this class this is because
    /// originally the initial version of the software allowed individual
    /// user permissions which prooved to be too complex so has been
    /// re-written as permission groups
    /// </summary>
    class Permission
    {
        public int Id { get; set; }
        public string GroupName { get; set; }

        private string _permissionLinkList { get; set; }

        /// <summary>
        /// Setting this property rebuilds PermissionTables from the database straight away, with
        /// one query per comma-separated entry. This includes the object initializers in CollectAll
        /// and CollectOne. Setting null gives an empty list.
        /// </summary>
        public string PermissionLinkList
        {
            get { return _permissionLinkList; }
            set 
            {
                this.PermissionTables = PopulatePermissionAttrib(value);
                _permissionLinkList = value;
            }
        }
        public List<PermissionTable> PermissionTables { get; set; }
        
        public string Description { get; set; }


        /// <summary>
        /// Permission table is queried and all permission groups are returned to 
        /// the caller
        /// </summary>
        /// <returns></returns>
        internal List<Permission> CollectAll()
        {
            List<Permission> pSet = new List<Permission>();

            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(AFWideSettings.SqlConnectionString))
                {
                    sqlConnection.Open();

                    using (SqlCommand sqlCommand = new SqlCommand(
                        "select id, groupname, permissionlinklist, description from PermissionGroups",
                        sqlConnection))
                    {
                        SqlDataReader reader = sqlCommand.ExecuteReader();

                        // A null id is read as 0, so passing a group read this way to SaveOne
                        // would run an update, not an insert.
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                pSet.Add(
                                    new Permission()
                                    {
                                        Id = (reader.IsDBNull(0)) ? 0 : reader.GetInt32(0),
                                        GroupName = (reader.IsDBNull(1)) ? null : reader.GetString(1),
                                        PermissionLinkList = (reader.IsDBNull(2)) ? null : reader.GetString(2),
                                        Description = (reader.IsDBNull(3)) ? null : reader.GetString(3)
                                    });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AFWideSettings.GeneralErrorMessage(ex.Message);
            }

            return pSet;
        }

        /// <summary>
        /// When passed a permission Id a passed in to the database
        /// to fetch the permission group
        /// </summary>
        /// <param name="permissionId"></param>
        /// <returns></returns>
        internal Permission CollectOne(int permissionId, int loggedinUser)
        {
            // If no row matches, a new Permission with Id 0 and null fields is returned instead of
            // null, and no history is written.
            Permission pSet = new Permission();

            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(AFWideSettings.SqlConnectionString))
                {
                    sqlConnection.Open();

                    using (SqlCommand sqlCommand = new SqlCommand(
                        "select id, groupname, permissionlinklist, description from PermissionGroups where id = @id",
                        sqlConnection))
                    {
                        sqlCommand.Parameters.AddWithValue("id", permissionId);

                        SqlDataReader reader = sqlCommand.ExecuteReader();

                        if (reader.HasRows)
                        {
                            reader.Read();
 
                            pSet = new Permission()
                            {
                                Id = (reader.IsDBNull(0)) ? 0 : reader.GetInt32(0),
                                GroupName = (reader.IsDBNull(1)) ? null : reader.GetString(1),
                                PermissionLinkList = (reader.IsDBNull(2)) ? null : reader.GetString(2),
                                Description = (reader.IsDBNull(3)) ? null : reader.GetString(3)
                            };

                            // RecordUserHistoryAction throws when loggedinUser is 0. The catch
                            // below reports that, and pSet is already filled, so the group is
                            // still returned.
                            UserActions.RecordUserHistoryAction(
                                new UserActions() { 
                                    AfUser = loggedinUser, RecordedAction = 
                                    "Permission Group " + pSet.GroupName + " opened by user" 
                                });
                            
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                AFWideSettings.GeneralErrorMessage(ex.Message);
            }

            return pSet;
        }


        /// <summary>
        /// Takes in a permission passed in from the classes UI
        /// then saves the details into the database, if the passed
        /// permission has a -1 as an Id an insert will 
        /// take place and an update will take place if it is anything other
        /// than a -1
        /// </summary>
        /// <param name="permission"></param>
        internal void SaveOne(Permission permission, int loggedinUser)
        {
            using (SqlConnection sqlConnection = new SqlConnection(AFWideSettings.SqlConnectionString))
            {
                sqlConnection.Open();

                string query;
                string actionType;

                // Only -1 marks a new group. Any other id, including 0, runs an update, and if no
                // row has that id nothing changes.
                if (permission.Id != -1)
                {
                    query = "Update PermissionGroups set " +
                        "groupname = @groupname, " +
                        "permissionlinklist = @permissionlinklist, " +
                        "description = @description " +
                        "where id = @id";

                    actionType = "Update";
                }
                else
                {
                    query = "Insert into PermissionGroups (" +
                        "groupname, permissionlinklist, description) " +
                        "values (@groupname,@permissionlinklist,@description); SELECT SCOPE_IDENTITY()";

                    actionType = "Insert";
                }

                try
                {
                    using (SqlCommand sqlCommand = new SqlCommand(query, sqlConnection))
                    {
                        sqlCommand.Parameters.AddWithValue("groupname", permission.GroupName);
                        sqlCommand.Parameters.AddWithValue("permissionlinklist", permission.PermissionLinkList);
                        sqlCommand.Parameters.AddWithValue("description", permission.Description);

                        // The id is added for both queries. The insert does not use it.
                        sqlCommand.Parameters.AddWithValue("id", permission.Id);

                        // On insert the new group's id comes back, and the audit record takes it.
                        object newId = sqlCommand.ExecuteScalar();

                        UserActions.RecordDatabaseContact(new UserActions()
                        {
                            AfRecordId = permission.Id != -1 ? permission.Id : Convert.ToInt32(newId),
                            AfTable = "PermissionGroups",
                            AfUser = loggedinUser,
                            ChangeType = actionType,
                            NewData = permission.GroupName + " " + permission.PermissionLinkList + " " + permission.Description
                        });

                        // This throws when loggedinUser is 0. The catch below reports it after the
                        // save and the data record are already done.
                        UserActions.RecordUserHistoryAction(new UserActions()
                        {
                            AfUser = loggedinUser,
                            RecordedAction = "Permission Group " + permission.GroupName + " " + actionType
                        });
                    }
                }
                catch (Exception ex)
                {
                    AFWideSettings.GeneralErrorMessage(ex.Message);
                }

                sqlConnection.Close();
            }
        }

        /// <summary>
        /// Deletes the permission group from the database table and records 
        /// these actions on the system, some checks are carried out
        /// if the permissionid that is passed in to the method is TEN -
        /// which is the default administrator group then these can never be
        /// deleted
        /// </summary>
        /// <param name="permissionToDelete"></param>
        internal bool DeleteOne(Permission permissionToDelete, int loggedinUser)
        {
            bool deleteResult = false;

            // Group 10 is never deleted. The method returns false before touching the database.
            if (permissionToDelete.Id == 10)
                return false;

            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(AFWideSettings.SqlConnectionString))
                {
                    sqlConnection.Open();

                    // A group still set on any user is kept and the method returns false.
                    using (SqlCommand sqlCommand = new SqlCommand(
                        "select id from Users where permissiongroup = @permissiongroup ", sqlConnection))
                    {
                        sqlCommand.Parameters.AddWithValue("permissiongroup", permissionToDelete.Id);

                        SqlDataReader reader = sqlCommand.ExecuteReader();

                        if (!reader.HasRows)
                        {
                            // there are no users attached to this so we can
                            // delete it safely
                            reader.Close();

                            using (SqlCommand deleteCommand = new SqlCommand(
                                "delete from PermissionGroups where id = @id", sqlConnection))
                            {
                                deleteCommand.Parameters.AddWithValue("id", permissionToDelete.Id);

                                deleteCommand.ExecuteNonQuery();

                                UserActions.RecordDatabaseContact(new UserActions()
                                {
                                    AfRecordId = permissionToDelete.Id,
                                    AfTable = "PermissionGroups",
                                    AfUser = loggedinUser,
                                    ChangeType = "Delete"
                                });

                                UserActions.RecordUserHistoryAction(new UserActions()
                                {
                                    AfUser = loggedinUser,
                                    RecordedAction = "Deleted Permission Group " + permissionToDelete.Id
                                });

                                // True is set only after the delete and both audit records. If the
                                // history record throws, the result stays false even though the
                                // row has been deleted.
                                deleteResult = true;
                            }
                        }
                        else deleteResult = false;
                    }

                    sqlConnection.Close();
                }
            }
            catch (Exception ex)
            {
                AFWideSettings.GeneralErrorMessage(ex.Message);
            }

            return deleteResult;
        }

        /// <summary>
        /// This method exists so that once a user has logged in their menu
        /// items can be fetched but also so when someone has selected a user
        /// to edit or to add a permission group to the user we can collect 
        /// that data.
        /// 
        /// It loops through the permission table and extracts the 
        /// permission group add those menu items to the list
        /// </summary>
        internal List<PermissionTable> CollectPermissionTableOneUser(int permissiongroup)
        {
            // CollectAll expands every group's link list through the PermissionLinkList setter,
            // and then the chosen group's list is expanded again below.
            List<Permission> psetall = CollectAll();
            int idx = psetall.FindIndex(x => x.Id.Equals(permissiongroup));
            // A group that is not in the table grants nothing.
            List<PermissionTable> ptableSet = idx == -1 ? new List<PermissionTable>() : PopulatePermissionAttrib(psetall[idx].PermissionLinkList);  

            return ptableSet;
        }



        /// <summary>
        /// Breaks up the comma seperated string into
        /// the permission.
        /// 
        /// </summary>
        /// <param name="permissionLinkList"></param>
        private List<PermissionTable> PopulatePermissionAttrib(string permissionLinkList)
        {
            // Break up the list
            List<PermissionTable> permissionTables = new List<PermissionTable>();

            if (permissionLinkList == null)
                return permissionTables;

            // Entries are not trimmed or de-duplicated. For example, "3,7" runs two queries, and
            // "3,3" adds the same rows twice. An entry with no matching permissionid adds nothing.
            string[] items = permissionLinkList.Split(new[] { ',' });

            foreach (string permissionSplitListItem in items)
            {
                // An error on one entry is reported, and the loop carries on with the next one, so
                // the list can be partial.
                try
                {
                    using (SqlConnection sqlConnection = new SqlConnection(AFWideSettings.SqlConnectionString))
                    {
                        sqlConnection.Open();

                        using (SqlCommand sqlCommand = new SqlCommand(
                            "select id, permissionid, type, name, guiname from PermissionListTable " +
                            "where permissionid = @permissionSplitListItem",
                            sqlConnection))
                        {
                            sqlCommand.Parameters.Add(new SqlParameter("permissionSplitListItem", permissionSplitListItem));

                            SqlDataReader reader = sqlCommand.ExecuteReader();

                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    permissionTables.Add(
                                        new PermissionTable()
                                        {
                                            Id = (reader.IsDBNull(0)) ? 0 : reader.GetInt32(0),
                                            PermissionId = (reader.IsDBNull(1)) ? -1 : reader.GetInt32(1),
                                            Type = (reader.IsDBNull(2)) ? null : reader.GetString(2),
                                            Name = (reader.IsDBNull(3)) ? null : reader.GetString(3),
                                            GuiName = (reader.IsDBNull(4)) ? null : reader.GetString(4),
                                        });
                                }
                            }
                        }

                        sqlConnection.Close();
                    }
                }
                catch (Exception ex)
                {
                    AFWideSettings.GeneralErrorMessage(ex.Message);
                }

            }

            return permissionTables;
        }


        /// <summary>
        /// Gets a list of all the permission available in the system - this is then
        /// used in the permission maintenance form to allow users to pick what
        /// permissions to add to the permission group
        /// </summary>
        /// <returns></returns>
        internal List<PermissionTable> CollectAllPermissions()
        {
            List<PermissionTable> ptableSet = new List<PermissionTable>();

            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(AFWideSettings.SqlConnectionString))
                {
                    sqlConnection.Open();

                    // The column order here differs from PopulatePermissionAttrib, so the reader
                    // ordinals below follow this query.
                    using (SqlCommand sqlCommand = new SqlCommand(
                        "Select permissionid, type, name, guiname, id from PermissionListTable",
                        sqlConnection))
                    {
                        SqlDataReader reader = sqlCommand.ExecuteReader();

                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                ptableSet.Add(
                                    new PermissionTable()
                                    {
                                        PermissionId = (reader.IsDBNull(0)) ? -1 : reader.GetInt32(0),
                                        Type = (reader.IsDBNull(1)) ? null : reader.GetString(1),
                                        Name = (reader.IsDBNull(2)) ? null : reader.GetString(2),
                                        GuiName = (reader.IsDBNull(3)) ? null : reader.GetString(3),
                                        Id = (reader.IsDBNull(4)) ? -1 : reader.GetInt32(4)
                                    });
                            }
                        }
                    }

                    sqlConnection.Close();
                }
            }
            catch (Exception ex)
            {
                AFWideSettings.GeneralErrorMessage(ex.Message);
            }

            return ptableSet;
        }
    }
}
