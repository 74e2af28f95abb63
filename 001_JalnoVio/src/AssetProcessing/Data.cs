/*
 * Reads, saves, deletes and swaps asset records in a SQL Server database, and fills the asset
 * combo boxes and the asset grid used by the WPF screens. Each method that runs SQL opens its own
 * SqlConnection from AFWideSettings.SqlConnectionString and reads columns by position, turning a
 * NULL integer into -1 and a NULL string into null. Single-asset reads all go through
 * OneAssetQuery, either directly or on a BackgroundWorker whose completion raises AssetCollected.
 * The group grid load runs on a second worker that a one-shot timer cancels. Saves, deletions and
 * swaps write history and database-contact records through UserActions, and a swap holds
 * DatabaseLocks records while it edits both assets.
 */
namespace JalnoVio.AssetProcessing
{
    using JalnoVio.Authentication;
    using static JalnoVio.GUI.AfMainWindow;
    using static JalnoVio.GUI.AssetMgt.AfAssetListing;
    using JalnoVio.Globals;
    using JalnoVio.RecordKeeping;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Timers;
    using System.Windows;
    using System.Windows.Threading;

    using Telerik.Windows.Controls;
    using Xceed.Wpf.Toolkit;
    using Telerik.Windows.Controls.GridView;
    using JalnoVio.LocationProcessing;
    using JalnoVio.GUI.AssetMgt.AssetActions;
    using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

    /// <summary>
    /// Apart from the grid worker, its timeout timer and the id of the last saving user, the
    /// methods keep no state between calls. Each query builds its objects from scratch and returns
    /// them.
    /// </summary>
    internal class Data : IDisposable
    {
        #region Variables
        /// <summary>
        /// Set by SaveOneAsset to the saving user. SwapOverTwoAssets passes it when it re-reads
        /// asset A, so it is 0 until a save has run on this instance.
        /// </summary>
        private int _userId;
        /// <summary>
        /// Holds the current group-grid load. PopulateGridAssetsByGroup replaces it on each call,
        /// and the worker handlers compare their sender with it so that a superseded load is
        /// ignored.
        /// </summary>
        private BackgroundWorker populateGridAssetsWorker;
        /// <summary>
        /// One-shot timeout for the current grid load. The completion handler stops it when the
        /// load finishes, and if it fires first it cancels the worker.
        /// </summary>
        private Timer cancelTimer;
        #endregion
        #region Events

        /// <summary>
        /// Raised from the completion handler of the background read started by
        /// CollectOneAsset(assetId, user). It carries the AssetLinked built by OneAssetQuery.
        /// Handlers must be attached before that read finishes, because the result is delivered
        /// only through this event.
        /// </summary>
        public event OneAssetCollectedEvent AssetCollected;

        public delegate void OneAssetCollectedEvent(AssetLinked assetLinked, EventArgs e);

        /// <summary>
        /// Raised by the grid-load completion handler after the grid, busy flag and status bar have
        /// been updated, including after a load that the timeout cancelled. A superseded load
        /// returns before this point and does not raise it. The null check means no subscriber is
        /// required.
        /// </summary>
        public event AssetGridPopulateComplete GridPopulated;

        public delegate void AssetGridPopulateComplete(EventArgs e);
        #endregion
        #region Enums
        /// <summary>
        /// Fields to check for empty values against
        /// required by the form to allow for saving
        /// </summary>
        internal enum AssetValidationRequired
        {
            CommonName,
            AssetType,
            Make,
            Model,
            InternalLocation,
            Location,
            SystemName,
            Gateway,
            SerialNumber
        }
        #endregion
        #region Collect One Asset
        /// <summary>
        /// Collect one asset by its id
        /// from the linked asset view
        /// </summary>
        /// <param name="assetId"></param>
        /// <returns></returns>
        internal AssetLinked CollectOneAsset(int assetId)
        {
            // Runs the query on the calling thread, so a UI caller waits for the database round
            // trip. The background form of this read is CollectOneAsset(assetId, user).
            return OneAssetQuery(assetId);

        }

        /// <summary>
        /// Starts an asynchronous read of one asset for the add/edit form and returns before the
        /// asset is loaded. It first writes a viewing entry to the user history and marks the form
        /// busy. Then it hands the id to a BackgroundWorker whose completion handler raises
        /// AssetCollected and clears the busy flag.
        /// </summary>
        internal void CollectOneAsset(int assetId, int user)
        {
            UserActions.RecordUserHistoryAction(new UserActions() {
                AfUser = user,
                RecordedAction = "Viewing asset " + assetId
            });
            // The busy indicator is cleared only in CollectOneAssetBgWorkerRunWorkerCompleted, so
            // it stays on for the whole database round trip.
            JalnoVio.GUI.AssetMgt.AfAssetAddEditForm.AssetForm.Busy.IsBusy = true;

            // Neither cancellation nor progress reporting is used. OneAssetQuery catches its own
            // database errors, so the worker finishes with a result rather than an error.
            BackgroundWorker assetGatherer = new BackgroundWorker()
            {
                WorkerReportsProgress = false,
                WorkerSupportsCancellation = false
            };
            assetGatherer.DoWork += new DoWorkEventHandler(CollectOneAssetBgWorker_DoWork);
            assetGatherer.RunWorkerCompleted +=new RunWorkerCompletedEventHandler(CollectOneAssetBgWorkerRunWorkerCompleted);
            // The id is boxed into the worker argument and cast back to int in
            // CollectOneAssetBgWorker_DoWork.
            assetGatherer.RunWorkerAsync(assetId);

            
        }

        /// <summary>
        /// BackgroundWorker raises RunWorkerCompleted on the synchronization context captured at
        /// RunWorkerAsync, which is the UI thread when the read was started from it. That is why
        /// the form's busy flag can be set here directly.
        /// </summary>
        private void CollectOneAssetBgWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // e.Result holds the AssetLinked from OneAssetQuery. The event is raised before the
            // busy flag is cleared, so handlers run while the form still shows as busy.
            AssetCollected(e.Result as AssetLinked,EventArgs.Empty);
            JalnoVio.GUI.AssetMgt.AfAssetAddEditForm.AssetForm.Busy.IsBusy = false;
        }

        /// <summary>
        /// Runs on a thread-pool thread and only performs the database read. No UI object is
        /// touched here.
        /// </summary>
        private void CollectOneAssetBgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
           e.Result =  OneAssetQuery((int) e.Argument);
        }

        /// <summary>
        /// Reads one row of AfViewAssetLinked by asset id and spreads its columns over five parts
        /// of an AssetLinked: asset, group, location, route and type. Columns are read by position,
        /// so the view's column order is part of this method's contract. When no row matches, or
        /// the query fails, none of the five parts is assigned here; a failure is shown through
        /// GeneralErrorMessage rather than thrown.
        /// </summary>
        private AssetLinked OneAssetQuery(int assetId)
        {
            AssetLinked asset = new AssetLinked();
            try
            {
                // The connection is opened per call and released by the using block even when the
                // query throws.
                using (SqlConnection conn = new SqlConnection(AFWideSettings.SqlConnectionString))
                {
                    conn.Open();
                    // The id is sent as a parameter, and AddWithValue infers an int parameter type
                    // from the boxed value.
                    using (SqlCommand cmd = new SqlCommand("SELECT * from AfViewAssetLinked where assetid = @id", conn))
                    {
                        cmd.Parameters.AddWithValue("id", assetId);
                        SqlDataReader sqlreader = cmd.ExecuteReader();
                        // Only the first row is read, because an asset id is expected to match at
                        // most one row of the view. HasRows reports whether the result set has any
                        // row at all, so checking it after the single Read tells whether that Read
                        // found a row.
                        sqlreader.Read();
                        if (sqlreader.HasRows)
                        {
                            // NULL integers become -1 and NULL strings become null. Column 0 is
                            // read with GetValue and an int cast, which needs the column to come
                            // back as an int. The infrastructure id, media and linked assets come
                            // from columns 24, 25 and 26, after the group and location columns
                            // read below.
                            AssetItem assetItem = new AssetItem()
                            {
                                AssetId = sqlreader.IsDBNull(0)
                                ? -1
                                : (int)sqlreader.GetValue(0),
                                AssetCommonName = sqlreader.IsDBNull(1)
                                ? null
                                : sqlreader.GetString(1),
                                AssetCode = sqlreader.IsDBNull(2)
                                ? null
                                : sqlreader.GetString(2),
                                AssetSerial = sqlreader.IsDBNull(3)
                                ? null
                                : sqlreader.GetString(3),
                                AssetInternalLocation = sqlreader.IsDBNull(4)
                                ? null
                                : sqlreader.GetString(4),
                                AssetModel = sqlreader.IsDBNull(5)
                                ? null
                                : sqlreader.GetString(5),
                                AssetMake = sqlreader.IsDBNull(6)
                                ? null
                                : sqlreader.GetString(6),
                                AssetMac = sqlreader.IsDBNull(7)
                                ? null
                                : sqlreader.GetString(7),
                                AssetNotes = sqlreader.IsDBNull(8)
                                ? null
                                : sqlreader.GetString(8),
                                AssetInfrastructureId = sqlreader.IsDBNull(24)
                                ? -1
                                : sqlreader.GetInt32(24),
                                AssetLocation = sqlreader.IsDBNull(13)
                                ? -1
                                : sqlreader.GetInt32(13),
                                AssetType = sqlreader.IsDBNull(15)
                                ? -1
                                : sqlreader.GetInt32(15),
                                AssetMedia = sqlreader.IsDBNull(25)
                                ? null
                                : sqlreader.GetString(25),
                                AssetsLinked = sqlreader.IsDBNull(26)
                                ? null
                                : sqlreader.GetString(26)
                            };
                            // The group name and id come from columns 21 and 22. A NULL group id
                            // becomes -1.
                            GroupItem group = new GroupItem()
                            {
                                GroupName = sqlreader.IsDBNull(21)
                                ? null
                                : sqlreader.GetString(21),
                                GroupId = sqlreader.IsDBNull(22)
                                ? -1
                                : sqlreader.GetInt32(22)
                            };
                            // Column 13 feeds both LocationId here and AssetLocation above, so the
                            // two always hold the same value for a loaded asset. Columns 16 to 20
                            // carry the location's category and contact details.
                            LocationItem location = new LocationItem()
                            {
                                LocationName = sqlreader.IsDBNull(10)
                                ? null
                                : sqlreader.GetString(10),
                                LocationId = sqlreader.IsDBNull(13)
                                ? -1
                                : sqlreader.GetInt32(13),
                                LocationCategory = sqlreader.IsDBNull(16)
                                ? null
                                : sqlreader.GetString(16),
                                LocationAddress = sqlreader.IsDBNull(17)
                                ? null
                                : sqlreader.GetString(17),
                                LocationTel = sqlreader.IsDBNull(18)
                                ? null
                                : sqlreader.GetString(18),
                                LocationContactName = sqlreader.IsDBNull(19)
                                ? null
                                : sqlreader.GetString(19),
                                LocationPostCode = sqlreader.IsDBNull(20)
                                ? null
                                : sqlreader.GetString(20)
                            };
                            // The route name comes from column 11 and the route id from column 14.
                            // A NULL route id becomes -1.
                            RouteItem route = new RouteItem()
                            {
                                RouteName = sqlreader.IsDBNull(11)
                                ? null
                                : sqlreader.GetString(11),
                                RouteId = sqlreader.IsDBNull(14)
                                ? -1
                                : sqlreader.GetInt32(14)
                            };
                            // Column 15 feeds both TypeId here and AssetItem.AssetType above, in
                            // the same way that column 13 is shared for the location.
                            AssetType type = new AssetType()
                            {
                                TypeName = sqlreader.IsDBNull(9)
                                ? null
                                : sqlreader.GetString(9),
                                TypeId = sqlreader.IsDBNull(15)
                                ? -1
                                : sqlreader.GetInt32(15)
                            };

                            // These assignments are reached only when a row was found. Otherwise
                            // the AssetLinked is returned exactly as its constructor left it.
                            asset.AssetItems = assetItem;
                            asset.GroupItems = group;
                            asset.LocationItems = location;
                            asset.RouteItems = route;
                            asset.AssetTypes = type;

                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                // The error is shown to the user, not thrown. A caller cannot tell a failed read
                // from a missing row except by the parts that were not assigned.
                AFWideSettings.GeneralErrorMessage(ex.Message);
            }

            return asset;
        }

        /// <summary>
        /// Returns the same result as CollectOneAsset(assetId) without writing a history entry or
        /// raising AssetCollected. SwapOverTwoAssets uses it to read asset A's linked assets again
        /// from the database.
        /// </summary>
        internal AssetLinked CollectOneAsset(int assetId, int user, bool donotraiseevent)
        {
            return OneAssetQuery(assetId);
        }
        #endregion
        #region Delete One Asset
        /// <summary>
        /// Delete one asset from the database
        /// </summary>
        /// <param name="assetData"></param>
        internal void DeleteOneAsset(AssetItem assetData, int userId)
        {
            // A zero asset id or user id is treated as a caller error and thrown before the user
            // is asked anything.
            if (assetData.AssetId == 0 || userId == 0)
            {
                throw new Exception("DeleteOneAsset Failed, incomplete data");
            }
            // -1 is the id that SaveOneAsset treats as a record not yet inserted, so there is no
            // row to delete and the method returns quietly.
            if (assetData.AssetId == -1)
            {
                return;
            }

            // Any answer other than Yes leaves the database untouched. No is passed as the default
            // result.
            MessageBoxResult result = MessageBox.Show(
                "Are you sure you want to delete the selected Asset?",
                "Confirm Deletion",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question,
                MessageBoxResult.No);
            // If user doesn't want to delete asset record, quit
            if (result != MessageBoxResult.Yes)
            {
                return;
            }
            // Before deleting the asset, if it is linked to assets, delete those as well
            // asset deletion will leave backlinks in these assets.
            List<int> assetsToDelete = BacklinkRelationalAssets(assetData.AssetId);
            // BacklinkRelationalAssets runs outside any try block, so a database error while
            // searching for links reaches the caller before anything is deleted. Each id it
            // returns belongs to an asset at the same location whose linked-assets list names this
            // asset.
            if (assetsToDelete.Count != 0)
            {
                AssetLinked asl;
                AssetItem assetItem;
                User user;
                Relational relational;
                foreach (var r in assetsToDelete)
                {
                    // For each linking asset, a Relational is built from an AssetLinked that
                    // carries only that asset's id, together with a User that carries only the
                    // deleting user's id.
                    asl = new AssetLinked();
                    assetItem = new AssetItem() { AssetId = r };
                    asl.AssetItems = assetItem;
                    user = new User() { Id = userId };
                    relational = new Relational(asl, user);
                    // The id passed is the id of the asset being deleted, so each linking asset is
                    // asked to drop its link to that asset.
                    relational.DeleteRelationalAsset(assetData.AssetId);
                    
                }
            }

            // The row delete runs after all back-link calls have returned. A database error here
            // is shown through GeneralErrorMessage and is not rethrown.
            try
            {
                using (SqlConnection conn = new SqlConnection(AFWideSettings.SqlConnectionString))
                {
                    conn.Open();
                    using (SqlCommand comm = new SqlCommand("Delete from Assets where assetid = @id", conn))
                    {
                        comm.Parameters.AddWithValue("id", assetData.AssetId);
                        comm.ExecuteNonQuery();
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                AFWideSettings.GeneralErrorMessage(ex.Message);
            }
            // The history and database-contact records are written after the try block. They are
            // therefore written whether or not the delete statement succeeded.
            UserActions.RecordUserHistoryAction(new UserActions()
            {
                AfUser = userId,
                RecordedAction = "Deleted Asset record "  + assetData.AssetId
            });
            UserActions.RecordDatabaseContact(new UserActions()
            {
                AfUser = userId,
                AfTable = "Assets",
                AfRecordId = assetData.AssetId,
                ChangeType = "Delete"
            });
        }

        /// <summary>
        /// Asset's are linked using a junction table and assetlinked query.
        /// This relationship doesn't use SQL referential integrity and consequently
        /// can not be deleted with a cascade.
        /// To avoid asset's traveling with a swap record, find all assets linked to
        /// that asset and remove the links, the assets themselves do not need to
        /// be changed.
        /// </summary>
        /// <returns></returns>
        private List<int> BacklinkRelationalAssets(int assetId)
        {
            // Stays 0 if the asset row is missing and becomes -1 if the asset's location is NULL.
            // Either value is then used as the location filter below.
            int locationId = 0;
            List<int> IdsFoundLinked = new List<int>();
            List<AssetItem> savedIds = new List<AssetItem>();

            // Collect the location of the item to be swapped
            using (SqlConnection conn = new SqlConnection(AFWideSettings.SqlConnectionString))
            {
                conn.Open();
                // Looks up the asset's own location first, because only assets at that same
                // location are searched for back-links.
                using (SqlCommand comm = new SqlCommand("SELECT assetlocation from Assets where assetid = @assetid", conn))
                {
                    comm.Parameters.AddWithValue("assetid", assetId);
                    SqlDataReader reader = comm.ExecuteReader();
                    reader.Read();
                    if (reader.HasRows)
                    {
                        locationId = reader.IsDBNull(0) ? -1 : reader.GetInt32(0);
                    }
                    // The reader is closed before the next command runs on the same connection. A
                    // connection allows only one open reader unless multiple active result sets
                    // are enabled.
                    reader.Close();
                }

                // Reads each asset at the location together with its comma-separated list of
                // linked asset ids. The result normally includes the asset being deleted as well.
                using (SqlCommand comm = new SqlCommand("SELECT assetid,linkedassets from AfViewAssetLinked where locationid = @locationid", conn))
                {
                    comm.Parameters.AddWithValue("locationid", locationId);
                    SqlDataReader reader = comm.ExecuteReader();
                    while (reader.Read())
                    {
                        if (reader.HasRows)
                        {
                            savedIds.Add(new AssetItem()
                            {
                                AssetId = reader.IsDBNull(0) ? -1 : reader.GetInt32(0),
                                AssetsLinked = reader.IsDBNull(1) ? null : reader.GetString(1)
                            });
                        }
                    }
                    reader.Close();
                }
                foreach (AssetItem saved in savedIds)
                {
                    if (saved.AssetsLinked != null)
                    {
                        // For example, an asset 7 whose list is "4,12" is returned when deleting
                        // asset 12 and ignored when deleting asset 5.
                        string[] assetsToDelete = saved.AssetsLinked.Split(',');
                        foreach (string assetsfound in assetsToDelete)
                        {
                            // Each entry is an asset id, keep the assets
                            // that link back to the asset being removed
                            try
                            {
                                // Int32.Parse accepts surrounding spaces, so " 12" still matches.
                                // An empty entry, such as the middle of "4,,12", or any
                                // non-numeric text throws, and the empty catch skips just that
                                // entry. An asset is added once per matching entry, so a list that
                                // names the deleted id twice yields that asset's id twice.
                                int linkedAssetId = Int32.Parse(assetsfound);
                                if (linkedAssetId.Equals(assetId))
                                {
                                    IdsFoundLinked.Add(saved.AssetId);
                                }
                            }
                            catch (Exception)
                            {
                                
                            }

                        }
                    }
                }
            }

            // Returns an empty list when nothing links back. An exception from either query is not
            // caught here and travels up through DeleteOneAsset to its caller.
            return IdsFoundLinked;
        }

        #endregion
        #region Swap Assets

        /// <summary>
        /// Opens window to allow users to 
        /// replace one asset with another,
        /// moving the location, infrastructure and media
        /// to the new asset
        /// </summary>
        /// <param name="asset"></param>
        internal void SwapOverTwoAssets(AssetItem assetData, User userData)
        {
            // A non-positive asset id, including the -1 loaded for a NULL, ends the swap before
            // anything is locked or shown. A non-positive user id does the same.
            if (assetData.AssetId <= 0)
            {
                return;
            }
            if (userData.Id <= 0)
            {
                return;
            }
            AssetSwapObject transferObject = new AssetSwapObject();
            // Asset A is read fresh from the database rather than taken from assetData, so the
            // wizard works from the stored values.
            transferObject.AssetA = CollectOneAsset(assetData.AssetId);
            // This status text stays until SaveOneAsset replaces it with its own saving and saved
            // messages.
            MainWindow.UpdateStatusBar("Replacing Assets");
            // Lock the asset
            DatabaseLocks lock1 = new DatabaseLocks()
            {
                Table = DatabaseLocks.AfTables.Assets,
                Record = transferObject.AssetA.AssetItems.AssetId,
                User = userData.Id
            };
            // A's lock is requested before the wizard opens. The result of TestForLock is kept and
            // checked together with B's once the wizard has closed.
            bool isLocked1 = DatabaseLocks.TestForLock(lock1, true, true);
            // Open wizard, select replacement asset and whether attributements are carried
            using (AfAssetSwapOver swap = new AfAssetSwapOver(transferObject))
            {
                
                // Setting Owner centres the dialog on the main window and keeps it above that
                // window. ShowDialog blocks until the wizard closes.
                swap.Owner = MainWindow;
                swap.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                swap.ShowDialog();
                // The wizard's transfer object replaces the local one. It carries the chosen asset
                // B, the three Maintain flags and WriteMode used below.
                transferObject = swap._transferobj; 
            }

            // If user cancels at any point the AssetA.Id will be -1
            // close and return the user to where they started
            if (transferObject.AssetA.AssetItems.AssetId == -1)
            {
                // Unlock the record
                DatabaseLocks.UnlockRecord(lock1);
                return; 
            }
            // B is known only after the wizard has closed, so its lock is requested now.
            DatabaseLocks lock2 = new DatabaseLocks()
            {
                Table = DatabaseLocks.AfTables.Assets,
                Record = transferObject.AssetB.AssetItems.AssetId,
                User = userData.Id
            };
            bool isLocked2 = DatabaseLocks.TestForLock(lock2, true, true);
            // If either lock test returns true, the swap stops with no data changed. A's lock is
            // released and the method returns.
            if (isLocked1 || isLocked2)
            {
                DatabaseLocks.UnlockRecord(lock1);
                return;
            }
            try
            {
                // B is re-read before any field changes, so storedAssetB keeps B's database
                // values. Those values are moved onto A after B's copy has been overwritten.
                AssetLinked storedAssetB = CollectOneAsset(transferObject.AssetB.AssetItems.AssetId);

                // Swap name
                transferObject.AssetB.AssetItems.AssetCommonName = transferObject.AssetA.AssetItems.AssetCommonName;
                // Don't want an identical name
                transferObject.AssetA.AssetItems.AssetCommonName =
                    transferObject.AssetA.AssetItems.AssetCommonName + " removed";

                // Swap location                
                transferObject.AssetB.AssetItems.AssetLocation = transferObject.AssetA.AssetItems.AssetLocation;
                // The infrastructure id moves together with the location. With the copied name,
                // this lets B take over A's place, while A's own name gains the " removed" suffix.
                transferObject.AssetB.AssetItems.AssetInfrastructureId = transferObject.AssetA.AssetItems.AssetInfrastructureId;

                // Each Maintain flag is a nullable bool, and null or false keeps B's own value.
                // WriteMode "append" joins B's value and A's with a space, "overwrite" takes A's
                // value, and any other mode leaves B unchanged. For example, B's internal location
                // "Rack 2" with A's "Comms room" appended becomes "Rack 2 Comms room".
                if (transferObject.MaintainLocation.HasValue)
                {
                    if (transferObject.MaintainLocation.Value)
                    {
                        switch (transferObject.WriteMode)
                        {
                            case "append":
                                transferObject.AssetB.AssetItems.AssetInternalLocation =
                                    transferObject.AssetB.AssetItems.AssetInternalLocation + " " +
                                    transferObject.AssetA.AssetItems.AssetInternalLocation;
                                break;
                            case "overwrite":
                                transferObject.AssetB.AssetItems.AssetInternalLocation =
                                    transferObject.AssetA.AssetItems.AssetInternalLocation;
                                break;
                        }
                    }
                }
                // Notes follow the same rule as the internal location. Appending to a null note
                // gives a leading space, because null concatenates as an empty string: null plus
                // A's "spare" gives " spare".
                if (transferObject.MaintainNotes.HasValue)
                {
                    if (transferObject.MaintainNotes.Value)
                    {
                        switch (transferObject.WriteMode)
                        {
                            case "append":
                                transferObject.AssetB.AssetItems.AssetNotes =
                                    transferObject.AssetB.AssetItems.AssetNotes + " " +
                                    transferObject.AssetA.AssetItems.AssetNotes;
                                break;
                            case "overwrite":
                                transferObject.AssetB.AssetItems.AssetNotes =
                                    transferObject.AssetA.AssetItems.AssetNotes;
                                break;
                        }
                    }
                }
                // Media are joined with a comma rather than a space. B's "9" appended with A's
                // "3,4" gives "9,3,4", and a null B gives ",3,4".
                if (transferObject.MaintainMedia.HasValue)
                {
                    if (transferObject.MaintainMedia.Value)
                    {
                        switch (transferObject.WriteMode)
                        {
                            case "append":
                                transferObject.AssetB.AssetItems.AssetMedia =
                                    transferObject.AssetB.AssetItems.AssetMedia + "," +
                                    transferObject.AssetA.AssetItems.AssetMedia;
                                break;
                            case "overwrite":
                                transferObject.AssetB.AssetItems.AssetMedia =
                                    transferObject.AssetA.AssetItems.AssetMedia;
                                break;
                        }
                    }
                }
                // B takes A's linked assets as read again from the database now, not the value
                // held in the wizard's copy.
                transferObject.AssetB.AssetItems.AssetsLinked =
                    CollectOneAsset(transferObject.AssetA.AssetItems.AssetId, _userId, true)
                        .AssetItems.AssetsLinked;

                // A takes B's former stored location, infrastructure, media and links, so the two
                // assets exchange places. A's internal location and notes stay as they were.
                transferObject.AssetA.AssetItems.AssetLocation = storedAssetB.AssetItems.AssetLocation;
                transferObject.AssetA.AssetItems.AssetInfrastructureId = storedAssetB.AssetItems.AssetInfrastructureId;
                transferObject.AssetA.AssetItems.AssetMedia = storedAssetB.AssetItems.AssetMedia;
                transferObject.AssetA.AssetItems.AssetsLinked = storedAssetB.AssetItems.AssetsLinked;

                // A is saved before B. SaveOneAsset catches its own database errors and reports
                // them, so a failed save does not reach the catch below, and the history entries
                // and unlocks still follow.
                SaveOneAsset(transferObject.AssetA.AssetItems, userData.Id);
                SaveOneAsset(transferObject.AssetB.AssetItems, userData.Id);
                // One history entry is written per asset, each naming the partner's asset code.
                UserActions.RecordUserHistoryAction(new UserActions()
                {
                    AfRecordId = transferObject.AssetA.AssetItems.AssetId,
                    AfTable = "Assets",
                    AfUser = userData.Id,
                    RecordedAction = "Swapping Asset with " + transferObject.AssetB.AssetItems.AssetCode
                });
                UserActions.RecordUserHistoryAction(new UserActions()
                {
                    AfRecordId = transferObject.AssetB.AssetItems.AssetId,
                    AfTable = "Assets",
                    AfUser = userData.Id,
                    RecordedAction = "Swapping Asset with " + transferObject.AssetA.AssetItems.AssetCode
                });
                // Both locks are released only after both saves and both history entries have
                // completed.
                DatabaseLocks.UnlockRecord(lock1);
                DatabaseLocks.UnlockRecord(lock2);
            }
            catch (Exception e)
            {
                // Any failure during the copy or either save is shown to the user and is not
                // rethrown to the caller; both records are unlocked.
                MessageBox.Show("Swap Failed : " + e.Message);
                DatabaseLocks.UnlockRecord(lock1);
                DatabaseLocks.UnlockRecord(lock2);
            }
        }

        #endregion
        #region Populate Grid with Assets

        /// <summary>
        /// Collect the assets of a group
        /// as id, name pairs ordered by name
        /// </summary>
        public Dictionary<int, string> CollectAllAssetMininal(int groupId)
        {
            // Builds id-to-label pairs for the assets of one group. The display name joins the
            // common name and the type name, and the code is then appended: "Till", type "POS",
            // code "A12" gives "Till POS A12". A NULL common name makes the whole name null, so
            // that label becomes a space followed by the code. Database errors are not caught in
            // this method.
            List<AssetItem> assetItems = new List<AssetItem>();
            using (SqlConnection conn = new SqlConnection(AFWideSettings.SqlConnectionString))
            {
                conn.Open();
                using (SqlCommand comm = new SqlCommand
                    ("Select assetid, assetcommonname, assetcode, typename from AfViewAssetLinked where groupid = @id", conn))
                {
                    comm.Parameters.AddWithValue("id", groupId);
                    SqlDataReader reader = comm.ExecuteReader();
                    while (reader.Read())
                    {
                        if (reader.HasRows)
                        {
                            assetItems.Add(new AssetItem()
                            {
                                AssetId = reader.IsDBNull(0) ? -1 : reader.GetInt32(0),
                                AssetCommonName = reader.IsDBNull(1) 
                                ? null
                                : reader.GetString(1) + " " + (reader.IsDBNull(3) ? null : reader.GetString(3)),
                                AssetCode = reader.IsDBNull(2) ? null : reader.GetString(2)

                            });
                        }
                    }

                }
            }
            // Sorting happens in memory on the combined name. ToDictionary throws
            // ArgumentException if two rows share an asset id, for example two rows whose NULL ids
            // were both mapped to -1.
            var sortedAssets = from x in assetItems
                orderby x.AssetCommonName
                    select x;

            return sortedAssets.ToDictionary(x => x.AssetId, y => y.AssetCommonName + " " + y.AssetCode);
        }

        /// <summary>
        /// Works like the group overload, with the query narrowed to one location by a second
        /// parameter.
        /// </summary>
        public Dictionary<int, string> CollectAllAssetMininal(int groupId, int locationId)
        {
            List<AssetItem> assetItems = new List<AssetItem>();
            using (SqlConnection conn = new SqlConnection(AFWideSettings.SqlConnectionString))
            {
                conn.Open();
                using (SqlCommand comm =
                    new SqlCommand(
                        "Select assetid, assetcommonname, assetcode, typename from AfViewAssetLinked where groupid = @id AND locationid = @locationid",
                        conn))
                {
                    comm.Parameters.AddWithValue("id", groupId);
                    comm.Parameters.AddWithValue("locationid", locationId);
                    SqlDataReader reader = comm.ExecuteReader();
                    while (reader.Read())
                    {
                        if (reader.HasRows)
                        {
                            assetItems.Add(new AssetItem()
                            {
                                AssetId = reader.IsDBNull(0) ? -1 : reader.GetInt32(0),
                                AssetCommonName = reader.IsDBNull(1)
                                    ? null
                                    : reader.GetString(1) + " " + (reader.IsDBNull(3) ? null : reader.GetString(3)),
                                AssetCode = reader.IsDBNull(2) ? null : reader.GetString(2)
                            });
                        }
                    }

                }
            }
            var sortedAssets = from x in assetItems
                    orderby x.AssetCommonName
                    select x;

            return sortedAssets.ToDictionary(x => x.AssetId, y => y.AssetCommonName + " " + y.AssetCode);
        }
        /// <summary>
        /// Works like the location overload, then removes each listed id from the results before
        /// sorting and building the dictionary.
        /// </summary>
        public Dictionary<int, string> CollectAllAssetMininal(int groupId, int locationId, List<int> dontshowids)
        {
            List<AssetItem> assetItems = new List<AssetItem>();
            using (SqlConnection conn = new SqlConnection(AFWideSettings.SqlConnectionString))
            {
                conn.Open();
                using (SqlCommand comm =
                    new SqlCommand(
                        "Select assetid, assetcommonname, assetcode, typename from AfViewAssetLinked where groupid = @id AND locationid = @locationid",
                        conn))
                {
                    comm.Parameters.AddWithValue("id", groupId);
                    comm.Parameters.AddWithValue("locationid", locationId);
                    SqlDataReader reader = comm.ExecuteReader();
                    while (reader.Read())
                    {
                        if (reader.HasRows)
                        {
                            assetItems.Add(new AssetItem()
                            {
                                AssetId = reader.IsDBNull(0) ? -1 : reader.GetInt32(0),
                                AssetCommonName = reader.IsDBNull(1)
                                    ? null
                                    : reader.GetString(1) + " " + (reader.IsDBNull(3) ? null : reader.GetString(3)),
                                AssetCode = reader.IsDBNull(2) ? null : reader.GetString(2)
                            });
                        }
                    }

                }
            }
            // Only the first row with each id is removed, and an id that is not in the results is
            // skipped. A null dontshowids throws NullReferenceException when the loop starts.
            foreach (int i in dontshowids)
            {
                int index = assetItems.FindIndex(x => x.AssetId.Equals(i));
                if (index != -1)
                {
                    assetItems.RemoveAt(index);
                }
            }

            var sortedAssets = from x in assetItems
                    orderby x.AssetCommonName
                    select x;

            return sortedAssets.ToDictionary(x => x.AssetId, y => y.AssetCommonName + " " + y.AssetCode);
        }
        #endregion

        #region Save or Update One Asset
        /// <summary>
        /// Save a new record or update an existing one
        /// </summary>
        /// <param name="assetData"></param>
        /// <param name="userId"></param>
        internal void SaveOneAsset(AssetItem assetData,int userId)
        {
            // A null asset throws before the try block, so this failure reaches the caller instead
            // of the message box.
            if (assetData == null)
            {
                throw new Exception("Asset Data null in SaveOneAsset");
            }
            

            // The busy flag and status text are set before the database work. They are cleared and
            // updated only at the end of the try block.
            MainWindow.Busy.IsBusy = true;
            MainWindow.UpdateStatusBar("Saving Asset " + assetData.AssetCommonName);
            // Stored for the history records below and for the re-read in SwapOverTwoAssets.
            _userId = userId;
            try
            {
                string syntax;
                string whichRecord; // Record for the db change record
                // An id of -1 selects an insert; any other id updates that row. The insert writes
                // eleven columns, and linkedmedia and linkedassets are written only by the update.
                if (assetData.AssetId == -1)
                {
                    syntax = "Insert into Assets (assetcommonname, assetcode, assetserial, assetinternallocation, assetmake, assetmodel,assetmac,assetnotes,assettype,assetlocation,assetinfrastructureid) values (@assetcommonname,@assetcode,@assetserial,@assetinternallocation,@assetmake,@assetmodel,@assetmac,@assetnotes,@assettype,@assetlocation,@assetinfrastructureid)";
                    whichRecord = "Insert";
                }
                else
                {
                    syntax = "Update Assets set " +
                               " assetcommonname = @assetcommonname, assetcode = @assetcode, assetserial = @assetserial, assetinternallocation = @assetinternallocation, assetmake = @assetmake, assetmodel = @assetmodel, assetmac = @assetmac, assetnotes = @assetnotes, assettype = @assettype, assetlocation = @assetlocation,assetinfrastructureid = @assetinfrastructureid, linkedmedia = @linkedmedia, linkedassets = @linkedassets " +
                               " where assetid = @assetid";
                    whichRecord = "Update";
                }

                using (SqlConnection conn = new SqlConnection(AFWideSettings.SqlConnectionString))
                {
                    conn.Open();
                    using (SqlCommand comm = new SqlCommand(syntax, conn))
                    {
                        comm.Parameters.AddWithValue("assetcommonname", assetData.AssetCommonName);
                        comm.Parameters.AddWithValue("assetcode", assetData.AssetCode);
                        comm.Parameters.AddWithValue("assetserial", assetData.AssetSerial);

                        comm.Parameters.AddWithValue("assetmake", assetData.AssetMake);
                        comm.Parameters.AddWithValue("assetmodel", assetData.AssetModel);
                        comm.Parameters.AddWithValue("assetmac", assetData.AssetMac);
                        comm.Parameters.AddWithValue("assetnotes", assetData.AssetNotes);

                        comm.Parameters.AddWithValue("assettype", assetData.AssetType);
                        comm.Parameters.AddWithValue("assetlocation", assetData.AssetLocation);
                        comm.Parameters.AddWithValue("assetid", assetData.AssetId);

                        // A blank or whitespace-only internal location is stored as NULL rather
                        // than as text, so clearing the field on the form clears the column.
                        if (assetData.AssetInternalLocation == null
                            || string.IsNullOrWhiteSpace(assetData.AssetInternalLocation))
                        {
                            comm.Parameters.AddWithValue("assetinternallocation", System.DBNull.Value);
                        }
                        else
                        {
                            comm.Parameters.AddWithValue("assetinternallocation", assetData.AssetInternalLocation);
                        }
                        // An infrastructure id of 0, or the -1 that the loaders use for NULL, is
                        // stored as NULL.
                        if (assetData.AssetInfrastructureId <= 0)
                        {
                            comm.Parameters.AddWithValue("assetinfrastructureid", System.DBNull.Value);
                        }
                        else
                        {
                            comm.Parameters.AddWithValue("assetinfrastructureid", assetData.AssetInfrastructureId);
                        }
                        // Media follow the same blank-to-NULL rule. A swap that leaves an asset
                        // with empty media therefore clears the column.
                        if (assetData.AssetMedia == null || string.IsNullOrWhiteSpace(assetData.AssetMedia))
                        {
                            comm.Parameters.AddWithValue("linkedmedia", System.DBNull.Value);
                        }
                        else
                        {
                            comm.Parameters.AddWithValue("linkedmedia", assetData.AssetMedia);
                        }
                        // Linked assets also follow the blank-to-NULL rule. The list is stored as
                        // the same comma-separated text that BacklinkRelationalAssets later
                        // splits.
                        if (assetData.AssetsLinked == null || string.IsNullOrWhiteSpace(assetData.AssetsLinked))
                        {
                            comm.Parameters.AddWithValue("linkedassets", System.DBNull.Value);
                        }
                        else
                        {
                            comm.Parameters.AddWithValue("linkedassets", assetData.AssetsLinked);
                        }


                        comm.ExecuteNonQuery();

                    }
                    conn.Close();
                }
                // The history and database-contact records are written only after the statement
                // has run, inside the try block, so a failed save records neither.
                UserActions.RecordUserHistoryAction(new UserActions()
                {
                    AfUser = _userId,
                    RecordedAction = whichRecord + " asset " + assetData.AssetId
                });

                // NewData joins the saved values with single spaces. A null field adds an empty
                // string, so two nulls in a row show up as extra spaces.
                UserActions.RecordDatabaseContact(new UserActions()
                {
                    AfTable = "Assets",
                    AfUser = _userId,
                    AfRecordId = assetData.AssetId,
                    ChangeType = whichRecord,
                    NewData =
                            assetData.AssetCommonName
                            + " " +
                            assetData.AssetCode
                            + " " +
                            assetData.AssetSerial
                            + " " +
                            assetData.AssetInternalLocation
                            + " " +
                            assetData.AssetMake
                            + " " +
                            assetData.AssetModel
                            + " " +
                            assetData.AssetMac
                            + " " +
                            assetData.AssetNotes
                            + " " +
                            assetData.AssetType
                            + " " +
                            assetData.AssetLocation
                            + " " +
                            assetData.AssetInfrastructureId
                            + " " +
                            assetData.AssetMedia
                });
                MainWindow.Busy.IsBusy = false;
                MainWindow.UpdateStatusBar(assetData.AssetCommonName + " Saved");
            }
            catch (Exception e)
            {
                // The error is shown and the method returns normally, so callers continue without
                // knowing that the save failed.
                AFWideSettings.GeneralErrorMessage(e.Message);
            }
        }
        #endregion

        #region Collect Combo Box Values
        /// <summary>
        /// Assets can be one of a number
        /// or types, these types are stored
        /// in the asset types table
        /// </summary>
        /// <returns></returns>

        public Dictionary<int, string> GetTypes()
        {
            // Keyed by type id. A failed read gives an empty dictionary, because
            // AssetTypeCollection then returns an empty list. Two types that share an id make
            // ToDictionary throw.
            return AssetTypeCollection().ToDictionary(x => x.TypeId, y => y.TypeName);
        }

        /// <summary>
        /// This function returns a list of Assets
        /// AssetType objects which other similar
        /// functions use.
        /// </summary>
        /// <returns></returns>
        public List<AssetType> CollectTypes()
        {
            // Returns the full AssetType objects, including TypeValidation, which the dictionary
            // form built by GetTypes leaves out.
            return AssetTypeCollection();
        }
        
        /// <summary>
        /// Populates a list of type AssetType, used
        /// by other functions in the class
        /// </summary>
        /// <returns></returns>
        private List<AssetType> AssetTypeCollection()
        {
            // Rows come back in whatever order the database returns them, since the query has no
            // ORDER BY.
            List<AssetType> types = new List<AssetType>();
            try
            {
                using (SqlConnection conn = new SqlConnection(AFWideSettings.SqlConnectionString))
                {
                    conn.Open();
                    using (SqlCommand comm =
                        new SqlCommand("Select typeid, typename, typefieldvalidation from AssetTypes", conn))
                    {
                        SqlDataReader reader = comm.ExecuteReader();
                        while (reader.Read())
                        {
                            if (reader.HasRows)
                            {
                                types.Add(new AssetType()
                                {
                                    TypeId = reader.IsDBNull(0) ? -1 : reader.GetInt32(0),
                                    TypeName = reader.IsDBNull(1) ? null : reader.GetString(1),
                                    TypeValidation = reader.IsDBNull(2) ? null : reader.GetString(2)
                                });
                            }
                        }

                    }
                    conn.Close();
                }
            }
            catch (Exception e)
            {

                AFWideSettings.GeneralErrorMessage(e.Message);
            }
            // The list is created before the try block, so an empty list is returned after an
            // error rather than null.
            return types;
        }

        /// <summary>
        /// Returns id-to-name pairs for every route, unsorted. Errors are shown and give an empty
        /// dictionary, while a duplicate route id makes ToDictionary throw outside the try block.
        /// </summary>
        public Dictionary<int, string> GetRoutes()
        {
            List<RouteItem> routes = new List<RouteItem>();
            try
            {
                using (SqlConnection conn = new SqlConnection(AFWideSettings.SqlConnectionString))
                {
                    conn.Open();
                    using (SqlCommand comm = new SqlCommand("Select routeid, routename from Routes", conn))
                    {
                        SqlDataReader reader = comm.ExecuteReader();
                        while (reader.Read())
                        {
                            if (reader.HasRows)
                            {
                                routes.Add(new RouteItem()
                                {
                                    RouteId = reader.IsDBNull(0) ? -1 : reader.GetInt32(0),
                                    RouteName = reader.IsDBNull(1) ? null : reader.GetString(1)
                                });
                            }
                        }

                    }
                    conn.Close();
                }
            }
            catch (Exception e)
            {

                AFWideSettings.GeneralErrorMessage(e.Message);
            }
            return routes.ToDictionary(x=> x.RouteId, y=> y.RouteName);
        }
        
        /// <summary>
        /// Retrieve a list of all groups for a combo
        /// as an id, name pair.
        /// </summary>
        /// <returns>Dictionary query<int, string></returns>
        public Dictionary<int, string> GetGroups()
        {
            // Unlike the dictionary from GetLocations, the groups are not sorted by name.
            List<GroupItem> groups = new List<GroupItem>();
            try
            {
                using (SqlConnection conn = new SqlConnection(AFWideSettings.SqlConnectionString))
                {
                    conn.Open();
                    using (SqlCommand comm = new SqlCommand("Select groupid, groupname from Groups", conn))
                    {
                        SqlDataReader reader = comm.ExecuteReader();
                        while (reader.Read())
                        {
                            if (reader.HasRows)
                            {
                                groups.Add(new GroupItem()
                                {
                                    GroupId = reader.IsDBNull(0) ? -1 : reader.GetInt32(0),
                                    GroupName = reader.IsDBNull(1) ? null : reader.GetString(1)
                                });
                            }
                        }

                    }
                    conn.Close();
                }
            }
            catch (Exception e)
            {

                AFWideSettings.GeneralErrorMessage(e.Message);
            }
            return groups.ToDictionary(x => x.GroupId, y => y.GroupName);
        }

        /// <summary>
        /// Get all Infrastructure information from a location
        /// which is used in building records
        /// </summary>
        /// <param name="locationId"></param>
        /// <returns></returns>

        public Dictionary<int, string> GetInfrastuctures(int locationId)
        {
            // A location id of 0 returns null rather than an empty dictionary, so callers binding
            // the result must handle both.
            if (locationId == 0)
            {
                return null;
            }
            // Gather the infrastructure ids 
            // related to a location
            List<int> ids = new List<int>();
            // Stays 0 when the location row is missing, and becomes -1 when numberinfrastructures
            // is NULL.
            int numberOfInfrastructures = 0;
            // Records for the combobox
            List<InfrastructureItem> infrastructures = new List<InfrastructureItem>();
            try
            {
                using (SqlConnection conn = new SqlConnection(AFWideSettings.SqlConnectionString))
                {
                    conn.Open();
                    using (SqlCommand comm =
                        new SqlCommand("Select locationinfrastructureid, locationinfrastructureid2, locationinfrastructureid3, locationinfrastructureid4, numberinfrastructures from Locations where locationid = @id ", conn))
                    {
                        comm.Parameters.AddWithValue("id", locationId);
                        SqlDataReader reader = comm.ExecuteReader();
                        reader.Read();
                        if (reader.HasRows)
                        {
                            // The four slot columns go into ids in order. A NULL slot becomes -1
                            // and is still queried if it falls within the count.
                            ids.Add(reader.IsDBNull(0) ? -1 : reader.GetInt32(0));
                            ids.Add(reader.IsDBNull(1) ? -1 : reader.GetInt32(1));
                            ids.Add(reader.IsDBNull(2) ? -1 : reader.GetInt32(2));
                            ids.Add(reader.IsDBNull(3) ? -1 : reader.GetInt32(3));
                            numberOfInfrastructures = reader.IsDBNull(4) ? -1 : reader.GetInt32(4);
                        }
                        // The reader is closed before the loop reuses the same connection for one
                        // query per slot.
                        comm.Dispose(); reader.Close();
                    }
                    // Only the first numberOfInfrastructures of the four slot ids are looked up.
                    // For example, 2 queries slots one and two. When numberinfrastructures is
                    // NULL, it is -1, and when no location row matched it stays 0; in both cases
                    // the loop does not run and an empty dictionary is returned.
                    for (int i = 0; i < numberOfInfrastructures; i++)
                    {

                        using (SqlCommand comm = new SqlCommand("select hostname, gateway, connectionid, connectiontype from Infrastucture where connectionid = @id", conn))
                        {
                            // ids always has four entries, so a count above four reaches ids[4],
                            // which throws ArgumentOutOfRangeException. The catch below shows that
                            // error, and the dictionary is built from the rows gathered so far.
                            comm.Parameters.AddWithValue("id", ids[i]);
                            SqlDataReader reader = comm.ExecuteReader();
                            // A slot can add several rows if more than one infrastructure row
                            // shares its connection id.
                            while (reader.Read())
                            {
                                if (reader.HasRows)
                                {
                                    infrastructures.Add(new InfrastructureItem()
                                    {
                                        Hostname = reader.IsDBNull(0) ? null : reader.GetString(0),
                                        Gateway = reader.IsDBNull(1) ? null : reader.GetString(1),
                                        ConnectionId = reader.IsDBNull(2) ? -1 : reader.GetInt32(2),
                                        ConnectionType = reader.IsDBNull(3) ? -1 : reader.GetInt32(3)
                                    });
                                }
                            }
                            reader.Close(); comm.Dispose();
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception e)
            {
                AFWideSettings.GeneralErrorMessage(e.Message);
            }
            
            // Labels join ConnectionTypeName, host name and gateway with spaces. Two slots that
            // point at the same connection add the same ConnectionId twice, which makes
            // ToDictionary throw here, outside the try block.
            return infrastructures.ToDictionary(x => x.ConnectionId, y => y.ConnectionTypeName + " " + y.Hostname + " " + y.Gateway);
        }

        /// <summary>
        /// Locations belong to a group so only show
        /// those in the relevant group from the location
        /// table.
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns>Dictionary query<int, string></returns>
        public Dictionary<int, string> GetLocations(int groupId)
        {
            // Names are read from the locationame column. Rows are sorted by name after reading,
            // and errors give an empty dictionary.
            List<LocationItem> location = new List<LocationItem>();
            try
            {
                using (SqlConnection conn = new SqlConnection(AFWideSettings.SqlConnectionString))
                {
                    conn.Open();
                    using (SqlCommand comm =
                        new SqlCommand("Select locationid, locationame from Locations where groupid = @groupid ", conn))
                    {
                        comm.Parameters.AddWithValue("groupid", groupId);
                        SqlDataReader reader = comm.ExecuteReader();
                        while (reader.Read())
                        {
                            if (reader.HasRows)
                            {
                                location.Add(new LocationItem()
                                {
                                    LocationId = reader.IsDBNull(0) ? -1 : reader.GetInt32(0),
                                    LocationName = reader.IsDBNull(1) ? null : reader.GetString(1)
                                });
                            }
                        }


                    }
                    conn.Close();
                }
            }
            catch (Exception e)
            {
                AFWideSettings.GeneralErrorMessage(e.Message);
            }
            // Sorting is done in memory, and a NULL name sorts first.
            var locations = from x in location
                            orderby x.LocationName
                            select x;


            return locations.ToDictionary(x => x.LocationId, y => y.LocationName);
        }

        #endregion
        #region Populate Grid All Assets

        // Collect all assets for a group and populate a datagrid
        internal void PopulateGridAssetsByGroup(int groupId, User user)
        {
            // Starts a background load of every asset in a group into the asset grid and returns
            // at once. Each call creates a new worker and a new timer and stores them in the
            // fields. Handlers from an earlier call compare their sender with these fields and
            // stop, so only the newest load updates the grid.
            MainWindow.UpdateStatusBar("Loading Assets...");

            populateGridAssetsWorker = new BackgroundWorker()
            {
                WorkerSupportsCancellation = true,
                WorkerReportsProgress = false
            };
            populateGridAssetsWorker.DoWork += populateGridAssetsWorker_DoWork;
            populateGridAssetsWorker.RunWorkerCompleted += populateGridAssetsWorker_RunWorkerCompleted;

            // The timer fires once, after 10000 milliseconds, because AutoReset is false, and its
            // handler cancels the load. The completion handler stops it first when the load
            // finishes in time. Setting Enabled to true already starts the timer, so the Start
            // call below changes nothing further.
            cancelTimer = new Timer()
            {

                Interval = 10000,
                Enabled = true,
                AutoReset = false
            };
            cancelTimer.Elapsed += new ElapsedEventHandler(cancelTimer_Elapsed);
            cancelTimer.Start();
            // The group id is passed as the worker argument and used unchanged as the SQL
            // parameter.
            populateGridAssetsWorker.RunWorkerAsync(groupId);
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread. The busy flag, status bar
        /// and message box are therefore each marshalled to the UI thread with
        /// Dispatcher.BeginInvoke.
        /// </summary>
        void cancelTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // A timer replaced by a newer load no longer cancels anything.
            if (sender != cancelTimer) return;
            try
            {
                // Cancelling only sets CancellationPending. A query already waiting in
                // ExecuteReader keeps running, and the checks in populateGridAssetsWorker_DoWork
                // then discard its rows.
                populateGridAssetsWorker.CancelAsync();
                cancelTimer.Stop();
                // The three updates are queued separately at Normal priority and run in the order
                // they were queued.
                Application.Current.Dispatcher.BeginInvoke(
                                DispatcherPriority.Normal,
                                new Action(
                                    delegate()
                                    {
                                        MainWindow.Busy.IsBusy = false;
                                    }
                                ));
                Application.Current.Dispatcher.BeginInvoke(
                                DispatcherPriority.Normal,
                                new Action(
                                    delegate()
                                    {
                                        MainWindow.UpdateStatusBar("Could not load assets, timeout error");
                                    }
                                ));
                Application.Current.Dispatcher.BeginInvoke(
                                DispatcherPriority.Normal,
                                new Action(
                                    delegate()
                                    {
                                        MessageBox.Show(
                                            "Operation Timed Out\n\nThe Server did not respond in the allowed time, please try again",
                                            "Timeout",
                                            MessageBoxButton.OK,
                                            MessageBoxImage.Warning,
                                            MessageBoxResult.OK);
                                    }
                                ));
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// After a timeout, e.Result is null. The grid then keeps its previous rows and the status
        /// bar keeps the timeout text, but the busy flag is cleared and GridPopulated is still
        /// raised.
        /// </summary>
        private void populateGridAssetsWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A load replaced by a newer one leaves the grid and the newer timer alone.
            if (sender != populateGridAssetsWorker) return;
            // Stopping the timer here prevents a load that finished in time from being reported as
            // a timeout.
            cancelTimer.Stop();
            List<AssetLinked> assets = e.Result as List<AssetLinked>;
            if (assets != null)
            {
                // The new list replaces the grid's ItemsSource. It is a plain List, so later
                // changes to it would not appear in the grid.
                AssetManage.RadGridAssetTable.ItemsSource = assets;
            }
            MainWindow.Busy.IsBusy = false;
            // The count shown is the number of view rows read for the group.
            if (assets != null)
            {
                MainWindow.UpdateStatusBar(String.Concat(assets.Count, " Assets Loaded"));
            }
            // Raised on every completed load of the current worker, whether or not rows arrived.
            if (GridPopulated != null)
            {
                GridPopulated(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread and builds one AssetLinked per view row for the group. Only
        /// the fields the grid needs are filled, so these objects carry no location, route, type or
        /// infrastructure ids, media or linked assets; CollectOneAsset returns the full record.
        /// </summary>
        private void populateGridAssetsWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Records for the query
            List<AssetLinked> assets = new List<AssetLinked>();
            // Checked before opening a connection, so a cancel that arrives first costs no
            // database work.
            if (populateGridAssetsWorker.CancellationPending)
            {
                return;
            }

            try
            {
                using (SqlConnection conn = new SqlConnection(AFWideSettings.SqlConnectionString))
                {
                    conn.Open();
                    
                    using (
                        SqlCommand comm = new SqlCommand("select * from afViewassetlinked where (groupid = @groupid)", conn))
                    {
                        // e.Argument is the boxed group id from PopulateGridAssetsByGroup.
                        comm.Parameters.AddWithValue("groupid", e.Argument);


                        SqlDataReader reader = comm.ExecuteReader();
                        while (reader.Read())
                        {
                            if (reader.HasRows)
                            {

                                // Checked before each row is built. Returning inside the using
                                // blocks still disposes the command and the connection.
                                if (populateGridAssetsWorker.CancellationPending)
                                {
                                    return;
                                }
                                // Column positions match OneAssetQuery: 0 to 8 for the asset, 9
                                // for the type name, 10 and 16 for the location, 11 for the route,
                                // and 21 and 22 for the group.
                                AssetItem assetItem = new AssetItem()
                                {
                                    AssetId = reader.IsDBNull(0)
                                ? -1
                                : (int)reader.GetValue(0),
                                    AssetCommonName = reader.IsDBNull(1)
                                ? null
                                : reader.GetString(1),
                                    AssetCode = reader.IsDBNull(2)
                                ? null
                                : reader.GetString(2),
                                    AssetSerial = reader.IsDBNull(3)
                                ? null
                                : reader.GetString(3),
                                    AssetInternalLocation = reader.IsDBNull(4)
                                ? null
                                : reader.GetString(4),
                                    AssetModel = reader.IsDBNull(5)
                                ? null
                                : reader.GetString(5),
                                    AssetMake = reader.IsDBNull(6)
                                ? null
                                : reader.GetString(6),
                                    AssetMac = reader.IsDBNull(7)
                                ? null
                                : reader.GetString(7),
                                    AssetNotes = reader.IsDBNull(8)
                                ? null
                                : reader.GetString(8),
                                };
                                GroupItem group = new GroupItem()
                                {
                                    GroupName = reader.IsDBNull(21)
                                ? null
                                : reader.GetString(21),
                                    GroupId = reader.IsDBNull(22)
                                ? -1
                                : reader.GetInt32(22),

                                };
                                LocationItem location = new LocationItem()
                                {
                                    LocationName = reader.IsDBNull(10)
                                ? null
                                : reader.GetString(10),
                                    LocationCategory = reader.IsDBNull(16)
                                ? null
                                : reader.GetString(16)
                                };
                                RouteItem route = new RouteItem()
                                {
                                    RouteName = reader.IsDBNull(11)
                                ? null
                                : reader.GetString(11)
                                };
                                AssetType type = new AssetType()
                                {
                                    TypeName = reader.IsDBNull(9)
                                ? null
                                : reader.GetString(9)
                                };
                                // The gateway from column 23 is the only infrastructure value
                                // loaded for the grid.
                                InfrastructureItem infrastructureitem = new InfrastructureItem()
                                {
                                    Gateway = reader.IsDBNull(23)
                                ? null
                                : reader.GetString(23)
                                };
                                assets.Add(new AssetLinked()
                                {
                                    AssetItems = assetItem,
                                    GroupItems = group,
                                    LocationItems = location,
                                    RouteItems = route,
                                    AssetTypes = type,
                                    InfrastructureItems = infrastructureitem
                                });

                            }
                        }
                    }

                    conn.Close();
                }
                // A cancel that arrives while the last rows are being read still discards the
                // whole list.
                if (
                    populateGridAssetsWorker.CancellationPending)
                {
                    return;
                }

                e.Result = assets;

            }
            catch (Exception ex)
            {
                // Errors are reported from this worker thread and leave e.Result null, which the
                // completion handler treats the same way as a cancelled load.
                AFWideSettings.GeneralErrorMessage(ex.Message);
            }

        }
        #endregion
        #region populate one asset
        /// <summary>
        /// Collect one Group item
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        internal GroupItem CollectOneGroup(int groupId)
        {
            // Only GroupName is filled, and GroupId is not set from the argument. A missing row or
            // a failed read leaves the name unassigned.
            GroupItem group = new GroupItem();
            try
            {
                using (SqlConnection conn = new SqlConnection(AFWideSettings.SqlConnectionString))
                {
                    conn.Open();
                    using (SqlCommand comm = new SqlCommand("select groupname from Groups where groupid = @id", conn))
                    {
                        comm.Parameters.AddWithValue("id", groupId);
                        SqlDataReader reader = comm.ExecuteReader();
                        reader.Read();
                        if (reader.HasRows)
                        {
                            // A NULL name is kept as null.
                            group.GroupName = reader.IsDBNull(0) ? null : reader.GetString(0);

                        }
                    }
                    conn.Close();

                }
            }
            catch (Exception e)
            {

                AFWideSettings.GeneralErrorMessage(e.Message);
            }
            return group;
        }

        /// <summary>
        /// Reads one Infrastucture row by connection id into an InfrastructureItem, column by
        /// column. NULL integers become -1 and NULL strings become null. If no row matches or the
        /// read fails, none of these fields is assigned here; a failure is shown through
        /// GeneralErrorMessage.
        /// </summary>
        public InfrastructureItem CollectOneInfrastucture(int infrastructureId)
        {
            InfrastructureItem infrastructure = new InfrastructureItem();
            try
            {
                using (SqlConnection conn = new SqlConnection(AFWideSettings.SqlConnectionString))
                {
                    conn.Open();
                    using (
                        SqlCommand comm =
                            new SqlCommand(
                                "SELECT connectionid, connectiontype, password, hostname, subnet, routerhostname, gateway, wanaddress, dialiernumber, accountnumbertelco, accountnumberlocal,custmfield1,custmfield2,custmfield3 " +
                                "from Infrastucture where connectionid = @id",
                                conn))
                    {
                        comm.Parameters.AddWithValue("id", infrastructureId);
                        SqlDataReader reader = comm.ExecuteReader();
                        reader.Read();
                        if (reader.HasRows)
                        {
                            // The connection id and connection type are integers; every other
                            // column from password onward is read as a string.
                            infrastructure.ConnectionId = reader.IsDBNull(0)
                                ? -1
                                : reader.GetInt32(0);
                            infrastructure.ConnectionType = reader.IsDBNull(1)
                                ? -1
                                : reader.GetInt32(1);
                            infrastructure.Password = reader.IsDBNull(2)
                                ? null
                                : reader.GetString(2);
                            infrastructure.Hostname = reader.IsDBNull(3)
                                ? null
                                : reader.GetString(3);
                            infrastructure.Subnet = reader.IsDBNull(4)
                                ? null
                                : reader.GetString(4);
                            infrastructure.RouterHostName = reader.IsDBNull(5)
                                ? null
                                : reader.GetString(5);
                            infrastructure.Gateway = reader.IsDBNull(6)
                                ? null
                                : reader.GetString(6);
                            infrastructure.WanAddress = reader.IsDBNull(7)
                                ? null
                                : reader.GetString(7);
                            infrastructure.DailerNumber = reader.IsDBNull(8)
                                ? null
                                : reader.GetString(8);
                            infrastructure.AccountNumberTelco = reader.IsDBNull(9)
                                ? null
                                : reader.GetString(9);
                            infrastructure.AccountNumberLocal = reader.IsDBNull(10)
                                ? null
                                : reader.GetString(10);
                            infrastructure.Custmfield1 = reader.IsDBNull(11)
                                ? null 
                                : reader.GetString(11);
                            infrastructure.Custmfield2 = reader.IsDBNull(12)
                                ? null : reader.GetString(12);
                            infrastructure.Custmfield3 = reader.IsDBNull(13)
                                ? null : reader.GetString(13);
                        }
                    }
                    conn.Close();

                }
            }
            catch (Exception e)
            {

                AFWideSettings.GeneralErrorMessage(e.Message);
            }
            return infrastructure;
        }

        /// <summary>
        /// Fills the location's name, contact details, category, postcode, route and address.
        /// LocationId is not copied from the argument. A missing row or a failed read leaves every
        /// field unassigned.
        /// </summary>
        internal LocationItem CollectOneLocation(int locationId)
        {
            LocationItem location = new LocationItem();
            try
            {

                using (SqlConnection conn = new SqlConnection(AFWideSettings.SqlConnectionString))
                {
                    conn.Open();
                    using (
                        SqlCommand comm =
                            new SqlCommand(
                                "select locationame, locationtel, locationcontactname, locationcategory, locationpostcode, locationroute, locationaddress from Locations where locationid = @id",
                                conn))
                    {
                        comm.Parameters.AddWithValue("id", locationId);
                        SqlDataReader reader = comm.ExecuteReader();
                        reader.Read();
                        if (reader.HasRows)
                        {
                            location.LocationName = reader.IsDBNull(0)
                                ? null
                                : reader.GetString(0);
                            location.LocationTel = reader.IsDBNull(1)
                                ? null
                                : reader.GetString(1);
                            location.LocationContactName = reader.IsDBNull(2)
                                ? null
                                : reader.GetString(2);
                            location.LocationCategory = reader.IsDBNull(3)
                                ? null
                                : reader.GetString(3);
                            location.LocationPostCode = reader.IsDBNull(4)
                                ? null
                                : reader.GetString(4);
                            // The route is an integer id, with -1 for NULL, rather than a route
                            // name.
                            location.LocationRoute = reader.IsDBNull(5)
                                ? -1
                                : reader.GetInt32(5);
                            location.LocationAddress = reader.IsDBNull(6)
                                ? null
                                : reader.GetString(6);
                        }
                    }
                    conn.Close();

                }
            }
            catch (Exception e)
            {

                AFWideSettings.GeneralErrorMessage(e.Message);
            }
            return location;
        }

        /// <summary>
        /// Only RouteName is set. An unknown id or a failed read returns a RouteItem with no name
        /// assigned here.
        /// </summary>
        internal RouteItem CollectOneRoute(int routeId)
        {
            RouteItem route = new RouteItem();
            try
            {
                
                using (SqlConnection conn = new SqlConnection(AFWideSettings.SqlConnectionString))
                {
                    conn.Open();
                    using (SqlCommand comm = new SqlCommand("select routename from Routes where routeid = @id", conn))
                    {
                        comm.Parameters.AddWithValue("id", routeId);
                        SqlDataReader reader = comm.ExecuteReader();
                        reader.Read();
                        if (reader.HasRows)
                        {
                            route.RouteName = reader.IsDBNull(0) ? null : reader.GetString(0);
                        }
                    }
                    conn.Close();

                }
            }
            catch (Exception e)
            {

                AFWideSettings.GeneralErrorMessage(e.Message);
            }
            return route;
        }
        #endregion

        public void Dispose()
        {
            
        }
    }
}
