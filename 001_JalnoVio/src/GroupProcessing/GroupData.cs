/*
 * Reads, saves and deletes rows of the Groups table and writes audit entries through UserActions.
 * PopulateGroupDataGrid binds every group's id and name to the group listing grid, and
 * CollectOneGroup loads one group's full record. A GroupId of -1 marks a group not yet stored:
 * SaveOneGroup inserts it instead of updating, and DeleteOneGroup ignores it. Database errors are
 * caught and shown through AFWideSettings.GeneralErrorMessage rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using JalnoVio.AssetProcessing;
using JalnoVio.Globals;
using JalnoVio.GUI;
using JalnoVio.GUI.GroupMgt;
using JalnoVio.RecordKeeping;
using Xceed.Wpf.Toolkit;
using Telerik.Windows.Controls;
using Authentication = JalnoVio.Authentication;
using System.Windows;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;
namespace JalnoVio.GroupProcessing
{
    internal class GroupData
    {
        /// <summary>
        /// Builds the whole list before binding, so on a database error the grid's current source
        /// is left unchanged.
        /// </summary>
        internal void PopulateGroupDataGrid()
        {
            var groups = new List<GroupItem>();
            try
            {
                using (var conn = new SqlConnection(AFWideSettings.SqlConnectionString))
                {
                    conn.Open();
                    using (
                        var cmd = new SqlCommand("Select groupid, groupname from Groups", conn))
                        {
                            var reader = cmd.ExecuteReader();

                            while (reader.Read())
                            {
                                if (!reader.HasRows) continue;
                                groups.Add(new GroupItem());
                                var i = groups.Count - 1;

                                // A null id becomes -1, the same value SaveOneGroup reads as a new
                                // group.
                                groups[i].GroupId = reader.IsDBNull(0) ? -1 : reader.GetInt32(0);
                                groups[i].GroupName = reader.IsDBNull(1) ? null : reader.GetString(1);
                            }
                        }
                    conn.Close();
                }
                AfGroupListing.GroupListing.RadGridGroupTable.ItemsSource = groups;
            }
            catch (Exception excp)
            {
                JalnoVio.Globals.AFWideSettings.GeneralErrorMessage(excp.Message);
            }
        }

        /// <summary>
        /// Returns a GroupItem even when the id has no row or the query fails; its fields then keep
        /// their defaults. The view is logged either way, with the name possibly null.
        /// </summary>
        internal GroupItem CollectOneGroup(int groupId, Authentication.User user)
        {
            var group = new GroupItem();
            try
            {
                using (var conn = new SqlConnection(AFWideSettings.SqlConnectionString))
                {
                    conn.Open();
                    using (
                        var cmd =
                            new
                                SqlCommand(
                                "Select groupid, groupname, groupaddress, groupcontact, groupcontacttel from Groups where groupid = @id",
                                conn))
                    {
                        cmd.Parameters.AddWithValue("id", groupId);
                        var reader = cmd.ExecuteReader();

                        reader.Read();

                        // HasRows is false when the id matches nothing, leaving the group's fields
                        // at their defaults.
                        if (reader.HasRows)
                        {
                            group.GroupId = reader.IsDBNull(0) ? -1 : reader.GetInt32(0);
                            group.GroupName = reader.IsDBNull(1) ? null : reader.GetString(1);
                            group.GroupAddress = reader.IsDBNull(2) ? null : reader.GetString(2);
                            group.GroupContact = reader.IsDBNull(3) ? null : reader.GetString(3);
                            group.GroupContactTel = reader.IsDBNull(4) ? null : reader.GetString(4);
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception excp)
            {
                AFWideSettings.GeneralErrorMessage(excp.Message);
            }

            UserActions.RecordUserHistoryAction(new UserActions
            {
                AfUser = user.Id,
                RecordedAction = "Viewing Group " + group.GroupName
            });

            return group;
        }

        internal void DeleteOneGroup(GroupItem groupItem, Authentication.User user)
        {
            // Null arguments throw before the try, so they reach the caller.
            if (groupItem == null || user == null) throw new Exception("DeleteOneGroup error");

            // -1 marks an unsaved group, so there is no row to delete.
            if (groupItem.GroupId == -1) return;

            try
            {
                using (var conn = new SqlConnection(AFWideSettings.SqlConnectionString))
                {
                    conn.Open();
                    bool hasLocations;
                    using (
                        var cmd = new SqlCommand("select count(*) from Locations where groupid = @id", conn))
                    {
                        cmd.Parameters.AddWithValue("id", groupItem.GroupId);
                        var reader = cmd.ExecuteReader();

                        reader.Read();
                        // COUNT(*) returns exactly one row, so column 0 is read directly; any
                        // count above zero blocks the delete.
                        hasLocations = reader.GetInt32(0) > 0;
                        reader.Close();
                    }

                    if (hasLocations)
                    {
                        MessageBox.Show(
                            "Locations are currently assigned to this Group!" + "\n\n" +
                            "You can not delete this Group while Locations are assgined to it." + "\n\n" +
                            "Group not deleted",
                            "Delete Failed", MessageBoxButton.OK, MessageBoxImage.Stop);
                        return;
                    }

                    // No is the default button. Only Yes runs the DELETE; No returns at once and
                    // skips the audit entries, while the using block still closes the connection.
                    if (MessageBox.Show(
                        "Are you sure you want to delete the selection Group?",
                        "Confirm Delete", MessageBoxButton.YesNo,
                        MessageBoxImage.Question,
                        MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        using (var cmd = new SqlCommand("Delete from Groups where groupid = @id", conn))
                        {
                            cmd.Parameters.AddWithValue("id", groupItem.GroupId);
                            cmd.ExecuteNonQuery();
                        }
                    }
                    else return;
                    conn.Close();
                }
                // These audit entries are written only when the user answers Yes.
                UserActions.RecordUserHistoryAction(new UserActions
                {
                    AfUser = user.Id,
                    RecordedAction = "Deleted Group record " + groupItem.GroupId
                });
                UserActions.RecordDatabaseContact(new UserActions
                {
                    AfUser = user.Id,
                    AfTable = "Groups",
                    AfRecordId = groupItem.GroupId,
                    ChangeType = "Delete"
                });
            }
            catch (Exception excp)
            {
                AFWideSettings.GeneralErrorMessage(excp.Message);
            }
        }

        /// <summary>
        /// Chooses INSERT when GroupId is -1 and UPDATE otherwise. The groupid parameter is added
        /// in both cases, and only the UPDATE text uses it.
        /// </summary>
        internal void SaveOneGroup(GroupItem groupItem, Authentication.User user)
        {
            if (groupItem == null) throw new Exception("Group is null in SaveOneGroup");
            string query;
            string actionType;

            // In this case its new
            if (groupItem.GroupId == -1)
            {
                query =
                    "Insert into Groups (groupname, groupaddress, groupcontact, groupcontacttel) values (@groupname,@groupaddress,@groupcontact,@groupcontacttel)";
                actionType = "Insert";
            }
            else
            {
                //In this case its an update
                query =
                    "Update Groups set  groupname = @groupname, groupaddress = @groupaddress, groupcontact = @groupcontact, groupcontacttel = @groupcontacttel where groupid = @groupid";
                actionType = "Update";
            }

            try
            {
                using (var conn = new SqlConnection(AFWideSettings.SqlConnectionString))
                {
                    conn.Open();
                    using (var cmd = new SqlCommand(query, conn))
                    {
                        cmd.Parameters.AddWithValue("groupid", groupItem.GroupId);
                        cmd.Parameters.AddWithValue("groupname", groupItem.GroupName);
                        cmd.Parameters.AddWithValue("groupaddress", groupItem.GroupAddress);
                        cmd.Parameters.AddWithValue("groupcontact", groupItem.GroupContact);
                        cmd.Parameters.AddWithValue("groupcontacttel", groupItem.GroupContactTel);
                        cmd.ExecuteNonQuery();
                    }
                    conn.Close();
                }
            }
            catch (Exception excp)
            {
                AFWideSettings.GeneralErrorMessage(excp.Message);
            }

            // The catch above does not return, so these entries are written whether or not the
            // save succeeded. For an insert the new id is not read back, so AfRecordId and NewData
            // carry -1.
            UserActions.RecordUserHistoryAction(new UserActions
            {
                AfUser = user.Id,
                RecordedAction =
                    actionType + " Group " + groupItem.GroupName
            });
            UserActions.RecordDatabaseContact(new UserActions
            {
                AfRecordId = groupItem.GroupId,
                AfTable = "Groups",
                AfUser = user.Id,
                ChangeType = actionType,
                NewData = groupItem.GroupId + " " + groupItem.GroupName + " " + groupItem.GroupAddress +  " " + groupItem.GroupContact + " " + groupItem.GroupContactTel
            });
        }
    }
}
