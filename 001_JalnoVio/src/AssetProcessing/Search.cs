/*
 * Searches the afViewassetlinked view for assets in one group whose chosen column contains the
 * search text, and shows the matches in the asset listing grid. AssetSearch maps the field index
 * to a column name, logs the search, and passes the terms, column and group id to a
 * BackgroundWorker as a three-element string array. The query and row mapping run on the worker.
 * The completion handler binds the result list to the grid and clears the main window's busy flag.
 * The flag is also cleared when the search text is blank.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using JalnoVio.Globals;
using JalnoVio.LocationProcessing;
using Telerik.Windows.Controls;
using JalnoVio.Authentication;
using JalnoVio.GUI;
using JalnoVio.GUI.AssetMgt;
using JalnoVio.RecordKeeping;
using Xceed.Wpf.Toolkit;

namespace JalnoVio.AssetProcessing
{
    internal class Search : IDisposable
    {
        /// <summary>
        /// searchfield 0 to 3 picks the column, and any other value falls back to assetcommonname.
        /// The column text placed in the SQL therefore always comes from these four fixed names.
        /// </summary>
        internal void AssetSearch(string searchterms, int searchfield, int groupid, User user)
        {
            string searchColumn;

            switch (searchfield)
            {
                case 0 :
                    searchColumn = "assetcommonname";
                    break;
                case 1 :
                    searchColumn = "assetcode";
                    break;
                case 2 :
                    searchColumn = "locationame";
                    break;
                case 3 :
                    searchColumn = "assetserial";
                    break;
                default :
                    searchColumn = "assetcommonname";
                    break;
            }

            // Blank or whitespace-only terms run no query and leave the grid as it is, only
            // clearing the busy flag.
            if (string.IsNullOrWhiteSpace(searchterms))
            {
                AfMainWindow.MainWindow.Busy.IsBusy = false;
                return;
            }

            UserActions.RecordUserHistoryAction(new UserActions
            {
                AfUser = user.Id,
                RecordedAction = "Searching assets for group " + groupid + " terms " + searchterms + " field " + searchColumn
            });             

            // Order matters: DoWork reads index 0 as the terms, 1 as the column and 2 as the group
            // id.
            var searchArguments = new string[3];
            searchArguments[0] = searchterms;
            searchArguments[1] = searchColumn;
            searchArguments[2] = groupid.ToString(CultureInfo.InvariantCulture);

            var bgSearch = new BackgroundWorker
            {
                WorkerSupportsCancellation = false,
                WorkerReportsProgress = false
            };
            bgSearch.DoWork += bgSearch_DoWork;
            bgSearch.RunWorkerCompleted += bgSearch_RunWorkerCompleted;
            // Returns at once; the query runs on a thread-pool thread, and the completed handler
            // runs on the thread that started the worker when it is a UI thread.
            bgSearch.RunWorkerAsync(searchArguments);
        }

        /// <summary>
        /// If DoWork caught an exception, e.Result was never set, so the grid's ItemsSource becomes
        /// null and the grid shows no rows.
        /// </summary>
        private void bgSearch_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            AfAssetListing.AssetManage.RadGridAssetTable.ItemsSource = (IEnumerable<AssetLinked>)e.Result;
            AfMainWindow.MainWindow.Busy.IsBusy = false;
        }

        private void bgSearch_DoWork(object sender, DoWorkEventArgs e)
        {
            var searchArguments = e.Argument as string[];
            var results = new List<AssetLinked>();

            try
            {
                using (var dbConnection = new SqlConnection(AFWideSettings.SqlConnectionString))
                {
                    dbConnection.Open();

                    if (searchArguments != null)
                        using (
                            var dbCommand =
                                new SqlCommand(
                                    "select * from afViewassetlinked where (" + searchArguments[1] +
                                    " LIKE @terms) AND (groupid = @groupid)", dbConnection))
                        {
                            // Wrapping the terms in % gives a contains match, e.g. "pump" matches
                            // "sump pump 2" as well as "pump" itself.
                            dbCommand.Parameters.AddWithValue("terms", "%" + searchArguments[0] + "%");
                            dbCommand.Parameters.AddWithValue("groupid", searchArguments[2]);

                            var dbDataReader = dbCommand.ExecuteReader();

                            // Fields are read by position, so the ordinals must follow the view's
                            // column order: 0-8 asset fields, 9 type, 10 location name, 11 route,
                            // 16 category, 21-22 group, 23 gateway. A null id becomes -1 and null
                            // text stays null. Changing the view's column order shifts every
                            // mapping.
                            while (dbDataReader.Read())
                            {
                                if (!dbDataReader.HasRows) continue;

                                // .IsDBNull returns true when isnull

                                // Create the Asset
                                var assetItem = new AssetItem
                                {
                                    AssetId = dbDataReader.IsDBNull(0) ? -1 : (int)dbDataReader.GetValue(0),
                                    AssetCommonName = dbDataReader.IsDBNull(1) ? null : dbDataReader.GetString(1),
                                    AssetCode = dbDataReader.IsDBNull(2) ? null : dbDataReader.GetString(2),
                                    AssetSerial = dbDataReader.IsDBNull(3) ? null : dbDataReader.GetString(3),
                                    AssetInternalLocation = dbDataReader.IsDBNull(4) ? null : dbDataReader.GetString(4),
                                    AssetModel = dbDataReader.IsDBNull(5) ? null : dbDataReader.GetString(5),
                                    AssetMake = dbDataReader.IsDBNull(6) ? null : dbDataReader.GetString(6),
                                    AssetMac = dbDataReader.IsDBNull(7) ? null : dbDataReader.GetString(7),
                                    AssetNotes = dbDataReader.IsDBNull(8) ? null : dbDataReader.GetString(8)
                                };

                                // Create Group that holds the asset
                                var groupItem = new GroupItem
                                {
                                    GroupName = dbDataReader.IsDBNull(21) ? null : dbDataReader.GetString(21),
                                    GroupId = dbDataReader.IsDBNull(22) ? -1 : dbDataReader.GetInt32(22)
                                };

                                // Create Location of the asset
                                var locationItem = new LocationItem
                                {
                                    LocationName = dbDataReader.IsDBNull(10) ? null : dbDataReader.GetString(10),
                                    LocationCategory = dbDataReader.IsDBNull(16) ? null : dbDataReader.GetString(16)
                                };

                                var routeItem = new RouteItem
                                {
                                    RouteName = dbDataReader.IsDBNull(11) ? null : dbDataReader.GetString(11)
                                };

                                var assetType = new AssetType
                                {
                                    TypeName = dbDataReader.IsDBNull(9) ? null : dbDataReader.GetString(9)
                                };

                                var infrastructureItem = new InfrastructureItem
                                {
                                    Gateway = dbDataReader.IsDBNull(23) ? null : dbDataReader.GetString(23)
                                };

                                // add all to the results
                                results.Add(new AssetLinked
                                {
                                    AssetItems = assetItem,
                                    GroupItems = groupItem,
                                    LocationItems = locationItem,
                                    RouteItems = routeItem,
                                    AssetTypes = assetType,
                                    InfrastructureItems = infrastructureItem
                                });
                            }
                        }
                    dbConnection.Close();
                }
                // Only reached when the query succeeds; on an exception the message is shown and
                // e.Result stays null.
                e.Result = results;
            }
            catch (Exception excp)
            {
                AFWideSettings.GeneralErrorMessage(excp.Message);
            }
        }

        #region IDisposable Members

        /// <summary>
        /// The class holds no resources, so disposing does nothing and exists only so callers can
        /// use it in a using block.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
    }
}
