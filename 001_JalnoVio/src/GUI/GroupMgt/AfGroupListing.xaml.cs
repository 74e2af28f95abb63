/*
 * Lists groups in a grid and tracks the selected group's id. Add, Edit and a double-click on a row
 * open the add/edit form modally with that id, then reload the grid. Delete passes the id to
 * GroupData and reloads. The static GroupListing field points at the most recently built instance.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalnoVio.AssetProcessing;
using JalnoVio.Authentication;
using JalnoVio.GroupProcessing;
using Telerik.Windows.Controls.GridView;
using GroupItem = JalnoVio.AssetProcessing.GroupItem;

namespace JalnoVio.GUI.GroupMgt
{
    /// <summary>
    /// Interaction logic for AfGroupListing.xaml
    /// </summary>
    public partial class AfGroupListing
    {
        /// <summary>
        /// Set in the constructor, so it refers to the latest listing created.
        /// </summary>
        public static AfGroupListing GroupListing;
        /// <summary>
        /// -1 means no selection; the add/edit form treats -1 as a new group.
        /// </summary>
        private int _selectedGroupId = -1;
        private readonly User _user;

        

        public AfGroupListing(User user)
        {
            InitializeComponent();
            GroupListing = this;
            _user = user;
            LoadGroupDataGrid();
            
        }

        private void LoadGroupDataGrid()
        {
            var groupData = new GroupData();
            groupData.PopulateGroupDataGrid();
        }

        private void LoadAddEditGroups()
        {
            var addGroup = new AfGroupAddEditForm(_selectedGroupId, _user)
                               {
                                   Owner = AfMainWindow.MainWindow,
                                   WindowStartupLocation = WindowStartupLocation.CenterOwner
                               };
            // ShowDialog blocks until the form closes, so the reload runs after either Save or
            // Cancel.
            addGroup.ShowDialog();
            LoadGroupDataGrid();
        }

        private void DeleteGroup()
        {
            // Only the id is filled in, and the call is made even when the id is -1.
            new GroupData().DeleteOneGroup(new GroupItem{GroupId = _selectedGroupId}, _user);
            LoadGroupDataGrid();
        }

        private void BtnGroupEdit_Click_1(object sender, RoutedEventArgs e)
        {
            LoadAddEditGroups();
        }

        private void BtnGroupDelete_Click(object sender, RoutedEventArgs e)
        {
            DeleteGroup();
        }

        private void BtnGroupAdd_Click(object sender, RoutedEventArgs e)
        {
            // The id stays -1 afterwards: select group 5, click Add, then Edit without
            // reselecting, and a new-group form opens.
            _selectedGroupId = -1;
            LoadAddEditGroups();
        }

        private void RadGridGroupTable_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
        {
            // A null or non-GroupItem selection throws here. The exception is swallowed, and the
            // id reset to -1, as when nothing has been selected.
            try
            {
                var group = (GroupItem)RadGridGroupTable.SelectedItem;

                _selectedGroupId = group.GroupId;
            }
            catch (Exception)
            { _selectedGroupId = -1; }
        }

        private void RadGridGroupTable_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var fe = e.OriginalSource as FrameworkElement;
            if (fe != null)
            {
                // Only double-clicks inside a grid row open the form, using the id from the last
                // selection change.
                var row = Telerik.Windows.Controls.ParentOfTypeExtensions.ParentOfType<GridViewRow>(fe);
                if (row != null)
                {
                    LoadAddEditGroups();
                }
            }
        }
    }
}
