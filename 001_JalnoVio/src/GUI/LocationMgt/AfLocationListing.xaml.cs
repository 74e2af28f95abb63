/*
 * Lists the locations of one group in a Telerik grid and lets the user add, edit, view or delete
 * them. The constructor stores the user, reads the subgroup column header from settings and
 * applies permissions. It then calls LoadGrid, which fixes the group id from the user's group lock
 * or from a group-selection dialog, and PopulateGrid then refreshes the grid. _selectedGroupId and
 * _selectedLocationId are shared by every handler. The grid selection handler keeps the location
 * id current, and the add, edit, delete and double-click paths pass these ids on. After a reported
 * save or a delete, PopulateGrid reloads the grid.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalnoVio.Authentication;
using JalnoVio.Globals;
using JalnoVio.LocationProcessing;
using JalnoVio.RecordKeeping;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace JalnoVio.GUI.LocationMgt
{
    public partial class AfLocationListing
    {
        /// <summary>
        /// Points at the most recently constructed instance, so it can be reached statically;
        /// constructing another listing overwrites it.
        /// </summary>
        internal static AfLocationListing LocationManage;
        /// <summary>
        /// Group whose locations are listed; 0 or less means no group is chosen, and PopulateGrid
        /// then disables all three buttons and stops.
        /// </summary>
        private int _selectedGroupId;
        /// <summary>
        /// -1 means no row is selected.
        /// </summary>
        private int _selectedLocationId;
        private readonly User _user;
        private string _subgroupname;
        public AfLocationListing(User user)
        {
            InitializeComponent();
            LocationManage = this;
            _user = user;
            _selectedLocationId = -1;
            // Read once here and reapplied as the subgroup column header on every PopulateGrid
            // call.
            _subgroupname = AFWideSettings.ReturnDatabaseConfigurationItem("subgroupname");
            DefinePermissionOverForm();
            LoadGrid();
        }
        private void LoadGrid()
        {
            // A GroupLock of -1 lets the user pick any group; any other value pins the listing to
            // that group and hides the group button.
            if (_user.GroupLock == -1)
            {
                // The dialog is only offered when at least one group exists; with none,
                // _selectedGroupId keeps its value, which is 0 on first load, so PopulateGrid
                // disables the buttons.
                if (new AssetProcessing.Data().GetGroups().Count != 0)
                {
                    using (var nLocGroupSelection = new AfSelectGroupDial())
                    {
                        nLocGroupSelection.Owner = AfMainWindow.MainWindow;
                        nLocGroupSelection.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        nLocGroupSelection.ShowDialog();
                        // Cancelling or choosing nothing keeps the previous group, so pressing the
                        // group button and cancelling leaves the current list in place.
                        if (nLocGroupSelection.SelectedGroupId > 0)
                        {
                            _selectedGroupId = nLocGroupSelection.SelectedGroupId;
                        }
                    }
                }
                else
                {
                    BtnGroup.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                _selectedGroupId = _user.GroupLock;
                BtnGroup.Visibility = Visibility.Hidden;
            }
            PopulateGrid();
        }
        private void DefinePermissionOverForm()
        {
            // Permission id 9 is treated as the right to change locations; without it only the
            // edit button stays usable, relabelled View.
            if (_user.PermissionTable.Find(x => x.PermissionId.Equals(9)) == null)
            {
                BtnLocationAdd.IsEnabled = false;
                BtnLocationDelete.IsEnabled = false;
                BtnLocationEdit.Content = "View";
            }
        }
        private void LoadLocationAddEditForm()
        {
            var nSavedSuccessful = false;
            using (var nAfLocationAddEdit = new AfLocationAddEditForm(_selectedLocationId, _user, _selectedGroupId))
            {
                nAfLocationAddEdit.Owner = AfMainWindow.MainWindow;
                nAfLocationAddEdit.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                nAfLocationAddEdit.ShowDialog();
                // Read inside the using block, before the form is disposed.
                nSavedSuccessful = nAfLocationAddEdit.LocationItemChanged;
            }
            // The grid is reloaded only when the form reports a change, so cancelling or just
            // viewing leaves it as it is.
            if (nSavedSuccessful)
            {
                PopulateGrid();
            }
        }
        private void PopulateGrid()
        {
            Customsubgroup.Header = _subgroupname;
            if (_selectedGroupId<=0)
            {
                BtnLocationAdd.IsEnabled=false;
                BtnLocationEdit.IsEnabled=false;
                BtnLocationDelete.IsEnabled=false;
                AfMainWindow.MainWindow.UpdateStatusBar("No group Selected");
                return;
            }
            // Add and Delete stay off for users without permission 9.
            BtnLocationAdd.IsEnabled=true;
            BtnLocationEdit.IsEnabled=true;
            BtnLocationDelete.IsEnabled=true;
            DefinePermissionOverForm();
            var nLocationData = new LocationData();
            nLocationData.PopulateLocationGrid(_selectedGroupId);
            // Sorts ascending on the column at index 1; a descriptor is added on each refresh.
            RadGridLocationTable.SortDescriptors.Add(new ColumnSortDescriptor { Column = RadGridLocationTable.Columns[1], SortDirection = System.ComponentModel.ListSortDirection.Ascending});
        }
        private void DeleteLocation()
        {
            // Builds a LocationItem holding only the id and passes the user with it; the grid is
            // reloaded afterwards so the removed row disappears.
            var nLocCollection = new LocationData();
            // Uses the selected location, or -1 if none is selected.
            nLocCollection.DeleteOneLocation(new LocationItem { LocationId = _selectedLocationId }, _user);
            PopulateGrid();
        }
        private void BtnLocationEdit_Click(object sender, RoutedEventArgs e)
        {
            // With no location selected there is nothing to edit; -1 would open the form to add.
            if (_selectedLocationId <= 0) return;
            LoadLocationAddEditForm();
        }
        /// <summary>
        /// Keeps _selectedLocationId in step with the grid so every button acts on the highlighted
        /// row.
        /// </summary>
        private void RadGridLocationTable_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
        {
            try
            {
                // The cast fails when nothing is selected, and the exception is swallowed and the
                // id reset, so no location that is not shown stays selected.
                var nLocationLinked = (LocationLinked)RadGridLocationTable.SelectedItem;
                _selectedLocationId = nLocationLinked.LocationItem.LocationId;
            }
            catch (Exception) 
            {
                _selectedLocationId = -1;
            }
        }
        private void BtnLocationAdd_Click_1(object sender, RoutedEventArgs e)
        {
            // The selected id is put back afterwards, since a cancelled add leaves the row selected.
            var nSelectedLocationId = _selectedLocationId;
            // Forcing -1 makes LoadLocationAddEditForm open the form for a new location even while
            // a row is highlighted.
            _selectedLocationId = -1;
            LoadLocationAddEditForm();
            _selectedLocationId = nSelectedLocationId;
        }
        private void BtnGroup_Click(object sender, RoutedEventArgs e)
        {
            LoadGrid();
        }
        private void BtnLocationDelete_Click(object sender, RoutedEventArgs e)
        {
            DeleteLocation();
        }
        private void RadGridLocationTable_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Acts only when the double-click lands inside a grid row, so clicks on headers or
            // empty space are ignored; it uses whatever id the selection handler last stored.
            var nFocusedElement = e.OriginalSource as FrameworkElement;
            if (nFocusedElement != null)
            {
                var nSelectedRow = nFocusedElement.ParentOfType<GridViewRow>();
                if (nSelectedRow != null)
                {
                    LoadLocationAddEditForm();
                }
            }
        }
    }
}
