/*
 * Keeps one asset's list of linked asset ids and lets the user add or remove entries. The list is
 * stored in the database as a comma-separated string in the Assets.linkedassets column. The
 * constructor reloads the source asset and builds an in-memory list of ids already in use: the
 * asset itself plus its current links. AddRelationalAsset and DeleteRelationalAsset each rebuild
 * the whole string and write it with one UPDATE. They then copy it into the reloaded asset and the
 * in-use list, record audit entries and raise LinkedassetUpdated. CollectRelationalAssetsByAsset
 * reads that same in-memory string, so it reflects changes made through this object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using Xceed.Wpf.Toolkit;
using JalnoVio.Authentication;
using JalnoVio.GUI;
using JalnoVio.GUI.AssetMgt;
using JalnoVio.Globals;
using JalnoVio.RecordKeeping;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace JalnoVio.AssetProcessing
{
    internal class Relational
    {
        /// <summary>
        /// The caller's asset; its id, name, group and location feed the selector dialog, the
        /// UPDATE's key and the audit records.
        /// </summary>
        private readonly AssetLinked _assetData;
        /// <summary>
        /// A fresh copy of the asset read from the database at construction; its AssetsLinked
        /// string is the working list that every method reads and rewrites.
        /// </summary>
        private readonly AssetLinked _collectSourceAssetUpdate;

        /// <summary>
        /// Ids handed to the selector dialog: the source asset first, then each linked id, e.g.
        /// links "12,40" give [source, 12, 40]. Add appends and delete removes the first match, so
        /// it stays in step with the saved string.
        /// </summary>
        private readonly List<int> _currentAssignedAssets = new List<int>();
        private readonly User _user;

        public Relational(AssetLinked assetData, User user)
        {
            _assetData = assetData;
            _user = user;

            // Reads the asset again rather than using assetData, so the link list starts from what
            // is stored now.
            _collectSourceAssetUpdate = new Data().CollectOneAsset(_assetData.AssetItems.AssetId);

            // Add the original asset (The one that we are adding a related asset to
            _currentAssignedAssets.Add(_assetData.AssetItems.AssetId);

            if (string.IsNullOrWhiteSpace(_collectSourceAssetUpdate.AssetItems.AssetsLinked)) return;

            var originalLinkedAssets = _collectSourceAssetUpdate.AssetItems.AssetsLinked;

            var originalLinkedAssetIds =
                originalLinkedAssets.Split(',');

            foreach (var linkedAssetId in originalLinkedAssetIds)
            {
                // int.Parse throws on any entry that is not a whole number, so the stored string
                // must hold only digits and commas, with no empty entries.
                _currentAssignedAssets.Add(int.Parse(linkedAssetId));
            }
        }

        public delegate void LinkedAssetUpdated();

        public event LinkedAssetUpdated LinkedassetUpdated;

        /// <summary>
        /// Returns one freshly loaded asset per linked id, in stored order, or null rather than an
        /// empty list when there are no links. Each id costs its own CollectOneAsset call.
        /// </summary>
        internal List<AssetLinked> CollectRelationalAssetsByAsset()
        {
            if(_assetData.AssetItems == null)
            {
                return null;
            }

            if(string.IsNullOrWhiteSpace(_collectSourceAssetUpdate.AssetItems.AssetsLinked))
            {
                return null;
            }

            var linkedAssets = _collectSourceAssetUpdate.AssetItems.AssetsLinked;
            return linkedAssets.Split(',').Select(int.Parse).ToList().Select(
                listofLinkedAsset => new Data().CollectOneAsset(listofLinkedAsset)).ToList();
        }

        /// <summary>
        /// Shows the selector modally, then appends the chosen id to the stored list, e.g. "12,40"
        /// plus 7 gives "12,40,7". With no prior links the result is just "7", so no leading comma
        /// appears.
        /// </summary>
        internal void AddRelationalAsset()
        {
            int selectedAssetId;

            using (
                var windowToSelectAnAsset = new AfAssetSelectorDialog(
                    "Set Child Asset for " + _assetData.AssetItems.AssetCommonName, true, _currentAssignedAssets,
                    _assetData.GroupItems.GroupId, _assetData.LocationItems.LocationId))
            {
                windowToSelectAnAsset.Owner = AfMainWindow.MainWindow;
                windowToSelectAnAsset.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                windowToSelectAnAsset.ShowDialog();

                selectedAssetId = windowToSelectAnAsset.selectedAssetId;
            }

            if (string.IsNullOrWhiteSpace(selectedAssetId.ToString(CultureInfo.InvariantCulture))) return;

            // A zero or negative id ends the method with nothing written, logged or raised.
            if (selectedAssetId <= 0) return;

            var updatedLinkedassets = new StringBuilder();

            // original linked assets
            if (!string.IsNullOrWhiteSpace(_collectSourceAssetUpdate.AssetItems.AssetsLinked))
            {
                var originalLinkedAssets = _collectSourceAssetUpdate.AssetItems.AssetsLinked;

                // Each original entry is followed by a comma, so the new id can be appended last
                // without a separator check.
                foreach (var itemToAppend in originalLinkedAssets.Split(','))
                {
                    updatedLinkedassets.Append(itemToAppend);
                    updatedLinkedassets.Append(",");
                }
            }

            // append new asset passed through from the asset selection
            updatedLinkedassets.Append((selectedAssetId.ToString(CultureInfo.InvariantCulture)));

            using (var dbConnection = new SqlConnection(AFWideSettings.SqlConnectionString))
            {
                dbConnection.Open();
                using (
                    var dbCommand =
                        new
                            SqlCommand(
                            "UPDATE Assets SET linkedassets = @linkedassets where assetid = @assetid",
                            dbConnection))
                {
                    dbCommand.Parameters.AddWithValue("linkedassets", updatedLinkedassets.ToString());
                    dbCommand.Parameters.AddWithValue("assetid", _assetData.AssetItems.AssetId);
                    dbCommand.ExecuteNonQuery();
                }
                dbConnection.Close();
            }
            // The saved list becomes this object's own, so a later add or delete starts from it.
            _collectSourceAssetUpdate.AssetItems.AssetsLinked = updatedLinkedassets.ToString();
            // Keeps the in-use list in step with the saved string for the next dialog.
            _currentAssignedAssets.Add(selectedAssetId);

            UserActions.RecordUserHistoryAction(new UserActions
            {
                AfUser = _user.Id,
                RecordedAction = "Added new relational asset " + selectedAssetId + " to asset " + _assetData.AssetItems.AssetId
            });
            UserActions.RecordDatabaseContact(new UserActions
            {
                AfRecordId = _assetData.AssetItems.AssetId,
                AfTable = "Assets",
                AfUser = _user.Id,
                ChangeType = "Update",
                NewData = "linked assets " + updatedLinkedassets
            });

            // Raised last, after the write, the local copy and the audit entries, so handlers that
            // reload see the new link.
            LinkedassetUpdated();
        }

        /// <summary>
        /// Removes the first entry matching removeAssetId from the stored list and writes the rest
        /// back. It reads the list as loaded in the constructor and changed since through this
        /// object.
        /// </summary>
        internal void DeleteRelationalAsset(int removeAssetId)
        {
            
            if (string.IsNullOrWhiteSpace(removeAssetId.ToString(CultureInfo.InvariantCulture))) return;
            if (removeAssetId <= 0) return;

            // Throws a NullReferenceException if the asset has no links.
            var allLinkedAssets = _collectSourceAssetUpdate.AssetItems.AssetsLinked.Split(',').ToList();

            try
            {
                // If the id is not in the list, FindIndex returns -1 and RemoveAt throws. The
                // message is shown and nothing is saved.
                allLinkedAssets.RemoveAt(
                    allLinkedAssets.FindIndex(x => x.Equals(removeAssetId.ToString(CultureInfo.InvariantCulture))));
            }
            catch (Exception excp)
            {
                MessageBox.Show(excp.Message, "JalnoVio Error", MessageBoxButton.OK, MessageBoxImage.Error,
                    MessageBoxResult.OK);
                return;
            }
            
            var relationalAssetsToSave = new StringBuilder();

            // append remaining assets from the original string
            if (allLinkedAssets.Count != 0)
            {
                foreach (var appendAssetId in allLinkedAssets)
                {
                    relationalAssetsToSave.Append(appendAssetId);
                    relationalAssetsToSave.Append(",");
                }
                // Drops the trailing comma, e.g. remaining [12, 7] becomes "12,7," and then
                // "12,7".
                relationalAssetsToSave.Remove(relationalAssetsToSave.Length - 1, 1);
            }
            else
            {
                // Appending DBNull.Value adds its text, which is empty, so an empty string is
                // saved; the constructor and CollectRelationalAssetsByAsset then treat the asset
                // as having no links.
                relationalAssetsToSave.Append(DBNull.Value);
            }

            // A failed UPDATE shows the message and returns before the local copy, in-use list,
            // audit or event change, so memory still matches the stored row.
            try
            {
                using (var dbconnection = new SqlConnection(AFWideSettings.SqlConnectionString))
                {
                    dbconnection.Open();

                    using (
                        var dbCommand =
                            new
                                SqlCommand("UPDATE Assets SET linkedassets = @linkedassets WHERE assetid = @assetid",
                                    dbconnection))
                    {
                        dbCommand.Parameters.AddWithValue("linkedassets", relationalAssetsToSave.ToString());
                        dbCommand.Parameters.AddWithValue("assetid", _assetData.AssetItems.AssetId);
                        dbCommand.ExecuteNonQuery();
                    }
                    dbconnection.Close();
                }
            }
            catch (Exception excp)
            {
                MessageBox.Show(excp.Message, "JalnoVio Error", MessageBoxButton.OK, MessageBoxImage.Error,
                MessageBoxResult.OK);
                return;
            }
            // The saved list becomes this object's own, so a later add or delete starts from it.
            _collectSourceAssetUpdate.AssetItems.AssetsLinked = relationalAssetsToSave.ToString();
            // Removes only the first matching id from the in-use list, as RemoveAt did for the
            // string list above.
            _currentAssignedAssets.Remove(removeAssetId);

            // The audit entries are written only once the update above has succeeded.
            UserActions.RecordUserHistoryAction(new UserActions
            {
                AfUser = _user.Id,
                RecordedAction = "Removed relational asset " + removeAssetId + " from asset " + _assetData.AssetItems.AssetId
            });
            UserActions.RecordDatabaseContact(new UserActions
            {
                AfRecordId = _assetData.AssetItems.AssetId,
                AfTable = "Assets",
                AfUser = _user.Id,
                ChangeType = "Update",
                NewData = "linked assets " + relationalAssetsToSave
            });

            if (LinkedassetUpdated != null)
            {
                LinkedassetUpdated();
            }
        }
    }
}
