/*
 * Lists the assets of one group in a Telerik grid and launches add, edit, delete, search and swap
 * actions on them. The constructor publishes the instance through AssetManage and picks the group,
 * either from a dialog or from the user's group lock. It then applies the permission check and
 * sets the custom column header, in that order. The group listing is refreshed through
 * Data.PopulateGridAssetsByGroup, and searches go through Search.AssetSearch. Shared state ties
 * the handlers together: _selectedAssetId is -1 when nothing is selected or for a new asset, and
 * _inSearchMode decides whether a save reruns the search or the group listing.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalnoVio.AssetProcessing;
using JalnoVio.Authentication;
using JalnoVio.GroupProcessing;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace JalnoVio.GUI.AssetMgt
{
    /// <summary>
    /// Interaction logic for AfAssetListing.xaml
    /// </summary>
    public partial class AfAssetListing
    {
        /// <summary>
        /// Set to the latest instance in the constructor, so each new listing replaces the previous
        /// reference.
        /// </summary>
        internal static AfAssetListing AssetManage;
        #region Globals

        /// <summary>
        /// Used for the group reload in the handlers, for delete and for reset; AddEditAsset uses
        /// its own Data instance instead.
        /// </summary>
        private readonly Data _assetData = new Data();
        /// <summary>
        /// Stays 0 until a group is chosen or locked; only a positive id enables the controls.
        /// </summary>
        private int _selectedGroupId;
        /// <summary>
        /// True once the placeholder search text has been cleared; ResetToGroup sets it back to
        /// false so the placeholder clears again on the next focus.
        /// </summary>
        private bool _searchFocusMade;
        /// <summary>
        /// Set by a search and cleared by reset; after a save it makes AddEditAsset rerun the
        /// search rather than the group listing.
        /// </summary>
        private bool _inSearchMode;
        private readonly User _userDetails;
        private int _selectedAssetId;
        /// <summary>
        /// Both values are copied from the add/edit form after it closes; _assetsavedData is what
        /// the GridPopulated handler looks for by common name.
        /// </summary>
        private bool _refreshgrid;
        private AssetItem _assetsavedData;
        #endregion

        public AfAssetListing(User userDetails)
        {
            InitializeComponent();
            AssetManage = this;
            _userDetails = userDetails;
            LoadGroupSelection();
            DefinePermissionOverForm();
            DefineCustomFields();
        }

        private void LoadGroupSelection()
        {
            // A GroupLock of -1 means the user may choose a group from the dialog, which is shown
            // only when any group exists. Otherwise the locked group is used and the group button
            // is hidden.
            if (_userDetails.GroupLock == -1)
            {
                if (new Data().GetGroups().Count != 0)
                {
                    using (var groupDialog = new AfSelectGroupDial {Owner = AfMainWindow.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner})
                    {
                        groupDialog.ShowDialog();
                        // A cancelled dialog returns before the enable/disable block, so the
                        // controls and the previous group are left as they were.
                        if (groupDialog.Cancelled)
                            return;
                        // A zero id from the dialog leaves the earlier group in place.
                        if (groupDialog.SelectedGroupId != 0)
                            _selectedGroupId = groupDialog.SelectedGroupId;
                    }
                }
                else
                {
                    // With no groups, _selectedGroupId stays 0, so the block below disables every
                    // control.
                    BtnGroup.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                _selectedGroupId = _userDetails.GroupLock;
                BtnGroup.Visibility = Visibility.Collapsed;
            }
            // Only a positive group id enables the controls; DefinePermissionOverForm runs after
            // this in the constructor and the group button, and disables add, delete and actions
            // again without permission 8.
            if (_selectedGroupId > 0)
            {
                BtnAssetAdd.IsEnabled = true;
                BtnAssetEdit.IsEnabled = true;
                BtnAssetDelete.IsEnabled = true;
                BtnSearch.IsEnabled = true;
                BtnReset.IsEnabled = true;
                BtnActions.IsEnabled = true;
                TxtCritera.IsEnabled = true;
                ComboSearchField.IsEnabled = true;
                // The busy indicator is set before loading; nothing in this class clears it.
                AfMainWindow.MainWindow.Busy.IsBusy = true;
                LblHeader.Content = new GroupData().CollectOneGroup(_selectedGroupId, _userDetails).GroupName + " Assets";
                try
                {
                    _assetData.PopulateGridAssetsByGroup(_selectedGroupId, _userDetails);
                    var sortDescriptors = RadGridAssetTable.SortDescriptors;
                    // The ascending sort on column index 1 is added each time this block succeeds,
                    // including every reselection through the group button.
                    var columnSortDescriptor = new ColumnSortDescriptor {Column = RadGridAssetTable.Columns[1], SortDirection = ListSortDirection.Ascending};
                    sortDescriptors.Add(columnSortDescriptor);
                }
                catch (Exception ex)
                {
                    // A failure while loading or sorting only shows the message; the controls stay
                    // enabled.
                    Globals.AFWideSettings.GeneralErrorMessage(ex.Message);
                }
            }
            else
            {
                BtnAssetAdd.IsEnabled = false;
                BtnAssetEdit.IsEnabled = false;
                BtnAssetDelete.IsEnabled = false;
                BtnSearch.IsEnabled = false;
                BtnReset.IsEnabled = false;
                BtnActions.IsEnabled = false;
                TxtCritera.IsEnabled = false;
                ComboSearchField.IsEnabled = false;
                AfMainWindow.MainWindow.UpdateStatusBar("No group Selected");
            }
        }
        private void DefinePermissionOverForm()
        {
            // Without permission 8 the edit button still opens the same add/edit form, but it is
            // labelled View.
            var addeditperGroup = _userDetails.PermissionTable.Find(x => x.PermissionId.Equals(8));
            if (addeditperGroup == null)
            {
                BtnAssetAdd.IsEnabled = false;
                BtnAssetDelete.IsEnabled = false;
                BtnActions.IsEnabled = false;
                BtnAssetEdit.Content = "View";
            }
        }

        private void DefineCustomFields()
        {
            // The column header text comes from the database configuration item "subgroupname".
            Customsubgroupname.Header = Globals.AFWideSettings.ReturnDatabaseConfigurationItem("subgroupname");
        }

        private void ResetToGroup()
        {
            // Leaves search mode, restores the italic placeholder text and reloads the group
            // listing.
            AfMainWindow.MainWindow.Busy.IsBusy = true;
            _inSearchMode = false;
            TxtCritera.Text = "Enter Search Terms";
            TxtCritera.FontStyle = FontStyles.Italic;
            TxtCritera.FontWeight = FontWeights.ExtraLight;
            _searchFocusMade = false;
            _assetData.PopulateGridAssetsByGroup(_selectedGroupId, _userDetails);
        }

        private void AddEditAsset()
        {
            var data = new Data();
            // The handler is subscribed on this local Data, which is the object used for the group
            // reload at the end. After a save in group mode it can then select the saved row; the
            // search path does not go through this subscription.
            data.GridPopulated += new Data.AssetGridPopulateComplete(_assetData_GridPopulated);
            using (var addEditForm = new AfAssetAddEditForm(_selectedAssetId, _userDetails, _selectedGroupId))
            {
                addEditForm.Owner = Window.GetWindow(this);
                addEditForm.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                addEditForm.ShowDialog();
                // The form's results are read after ShowDialog returns and before the using block
                // disposes the form.
                _refreshgrid = addEditForm.AssetChanged;
                _assetsavedData = addEditForm.UpdatedAsset;
            }
            // If the form reports no change, no reload happens.
            if (_refreshgrid == false)
                return;
            if (_inSearchMode)
            {
                PerformSearchofAssets();
                return;
            }
            data.PopulateGridAssetsByGroup(_selectedGroupId, _userDetails);
        }

        private void _assetData_GridPopulated(EventArgs e)
        {
            // Walks the grid items in order, counting until an item's AssetCommonName equals the
            // saved asset's. For example, a match on the third item gives foundAsset 2. With no
            // match the index stays 0 and foundRow stays null, so the view scrolls to the first
            // row and the selection is cleared.
            var rowIndex = 0;
            var foundAsset = 0;
            AssetLinked foundRow = null;
            foreach (var row in RadGridAssetTable.Items.Cast<object>().Select(row => row as AssetLinked))
            {
                // ReSharper disable once PossibleNullReferenceException
                if (row.AssetItems.AssetCommonName.Equals(_assetsavedData.AssetCommonName))
                {
                    foundAsset = rowIndex;
                    foundRow = row;
                    break;
                }
                ++rowIndex;
            }
            RadGridAssetTable.ScrollIndexIntoView(foundAsset);
            RadGridAssetTable.SelectedItem = foundRow;
            AfMainWindow.MainWindow.UpdateStatusBar(("Asset " + _assetsavedData.AssetCommonName + " saved"));
        }

        private void DeleteAsset()
        {
            // Deletion sends only the id and the user id, then reloads the group listing even when
            // search mode is on. The id is reset to -1, so edit and delete do nothing until a row
            // is selected again.
            _assetData.DeleteOneAsset(new AssetItem {AssetId = _selectedAssetId}, _userDetails.Id);
            _assetData.PopulateGridAssetsByGroup(_selectedGroupId, _userDetails);
            _selectedAssetId = -1;
        }

        #region Control methods
        private void TxtCritera_GotFocus(object sender, RoutedEventArgs e)
        {
            // The placeholder is cleared only on the first focus after construction or reset, so
            // typed text survives later focus changes.
            if (_searchFocusMade) return;
            TxtCritera.Text = null;
            TxtCritera.FontStyle = FontStyles.Normal;
            TxtCritera.FontWeight = FontWeights.Normal;
            _searchFocusMade = true;
        }
        private void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            PerformSearchofAssets();
        }

        private void PerformSearchofAssets()
        {
            // Search mode is set before the search, so later saves rerun it. The search field is
            // passed as the combo box's index, not its text.
            _inSearchMode = true;
            AfMainWindow.MainWindow.Busy.IsBusy = true;
            var searchData = new Search();
            searchData.AssetSearch(TxtCritera.Text, ComboSearchField.SelectedIndex, _selectedGroupId, _userDetails);
        }

        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            ResetToGroup();
        }

        private void BtnGroup_Click(object sender, RoutedEventArgs e)
        {
            // Permissions are applied again because LoadGroupSelection re-enables every control
            // when a group is chosen.
            LoadGroupSelection();
            DefinePermissionOverForm();
        }

        private void BtnAssetAdd_Click(object sender, RoutedEventArgs e)
        {
            // -1 tells the add/edit form to create rather than load an asset. The selected id is
            // put back afterwards, since a cancelled add leaves the row selected.
            var selectedAssetId = _selectedAssetId;
            _selectedAssetId = -1;
            AddEditAsset();
            _selectedAssetId = selectedAssetId;
        }

        private void BtnAssetEdit_Click(object sender, RoutedEventArgs e)
        {
            // With no asset selected there is nothing to edit; -1 would open the form to create.
            if (_selectedAssetId <= 0)
                return;
            AddEditAsset();
        }

        private void BtnAssetDelete_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedAssetId <= 0)
                return;
            DeleteAsset();
        }

        private void RadGridAssetTable_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
        {
            try
            {
                // Selection can be cleared or hold a non-AssetLinked item; the exception is
                // swallowed and the id reset, so no asset that is not shown stays selected.
                var selectedRecord = (AssetLinked) RadGridAssetTable.SelectedItem;
                _selectedAssetId = selectedRecord.AssetItems.AssetId;
            }
            catch (Exception)
            {    
                _selectedAssetId = -1;
            }

        }

        private void RadGridAssetTable_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var cell = e.OriginalSource as FrameworkElement;
            if (cell == null) return;
            // Only a double click inside a grid row opens the form, using whatever
            // _selectedAssetId currently holds; when that is -1 the form opens to create an asset.
            var row = cell.ParentOfType<GridViewRow>();
            // ReSharper disable once SuspiciousTypeConversion.Global
            if (row != null)
            {
                AddEditAsset();
            }
        }

        private void TxtCritera_KeyDown(object sender, KeyEventArgs e)
        {

            // Only the Return key starts a search; other keys fall through.
            switch (e.Key)
            {
                case Key.Return:
                    PerformSearchofAssets();
                    break;
            }
        }

        private void Swapassets_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the selected id and the user are passed. The group listing is then reloaded
            // through a new Data instance, not _assetData.
            new Data().SwapOverTwoAssets(new AssetItem { AssetId = _selectedAssetId }, _userDetails);
            var data = new Data();
            data.PopulateGridAssetsByGroup(_selectedGroupId, _userDetails);
        }
        #endregion
    }
}
