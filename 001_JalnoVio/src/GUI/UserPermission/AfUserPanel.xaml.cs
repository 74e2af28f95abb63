/*
 * Shows users and permission groups in two Telerik grids and remembers the id of the row last
 * selected in each. Add resets that id to -1 before opening the add/edit form. Edit, or a
 * double-click on a row, opens the form with the current id. Each modal form is shown, and once it
 * closes its grid is loaded again. Delete works on the remembered id, then resets it and reloads
 * the grid.
 */
using System.Windows;
using System.Windows.Input;
using JalnoVio.Authentication;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace JalnoVio.GUI.UserPermission
{
    /// <summary>
    /// Interaction logic for AfUserPanel.xaml
    /// </summary>
    public partial class AfUserPanel
    {
        /// <summary>
        /// -1 until a row is selected, so Edit with no selection opens the form for a new record.
        /// </summary>
        private int _selectedUserId = -1;
        /// <summary>
        /// Follows the same -1 rule as _selectedUserId; DeletePermission does nothing while it is
        /// -1.
        /// </summary>
        private int _selectedPermissionId = -1;
        private readonly User _user;

        public AfUserPanel(User user)
        {
            InitializeComponent();
            _user = user;
            LoadUserGrid();
            LoadPermissionGrid();
        }

        private void LoadUserGrid()
        {
            // A new list replaces ItemsSource on every call, so the grid shows the rows as they
            // stand after each add, edit or delete.
            RadGridUserTable.ItemsSource = new User().CollectAllUsers();
        }

        private void LoadPermissionGrid()
        {
            RadGridPermissionTable.ItemsSource = new Permission().CollectAll();
        }

        private void LoadAddEditUser()
        {
            var addUser = new AfUserAddEditForm(_selectedUserId, _user.Id)
                              {
                                  Owner = AfMainWindow.MainWindow,
                                  WindowStartupLocation = WindowStartupLocation.CenterOwner
                              };
            // ShowDialog blocks until the form closes, so the reload on the next line picks up
            // whatever the form saved.
            addUser.ShowDialog();
            LoadUserGrid();
        }

        private void LoadAddEditPermission()
        {
            var addPermission = new AfPermissionAddEditForm(_selectedPermissionId, _user.Id)
                                    {
                                        Owner = AfMainWindow.MainWindow,
                                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                                    };
            addPermission.ShowDialog();
            LoadPermissionGrid();
        }

        private void DeleteUser()
        {
            if (_selectedUserId == -1)
                return;

            // Only the Id is filled in the User passed to DeleteOneUser; _user.Id identifies the
            // acting user.
            new User().DeleteOneUser(new User { Id = _selectedUserId }, _user.Id);
            // Resetting to -1 makes a second Delete do nothing until another row is selected.
            _selectedUserId = -1;
            LoadUserGrid();
        }

        private void DeletePermission()
        {
            if (_selectedPermissionId == -1)
                return;

            // Group 10 and groups that still have users are refused.
            if (!new Permission().DeleteOne(new Permission { Id = _selectedPermissionId }, _user.Id))
            {
                // On refusal the selected id is kept and the grid is not reloaded.
                MessageBox.Show("This permission group cannot be deleted: it is the administrator group " +
                    "or users are still attached to it", "Delete Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            _selectedPermissionId = -1;
            LoadPermissionGrid();
        }

        private void BtnUserAdd_Click(object sender, RoutedEventArgs e)
        {
            // Resetting to -1 makes the form open for a new record even when a row is selected.
            _selectedUserId = -1;
            LoadAddEditUser();
        }

        private void BtnUserEdit_Click(object sender, RoutedEventArgs e)
        {
            LoadAddEditUser();
        }

        private void BtnUserDelete_Click(object sender, RoutedEventArgs e)
        {
            DeleteUser();
        }

        private void BtnPermissionAdd_Click(object sender, RoutedEventArgs e)
        {
            _selectedPermissionId = -1;
            LoadAddEditPermission();
        }

        private void BtnPermissionEdit_Click(object sender, RoutedEventArgs e)
        {
            LoadAddEditPermission();
        }

        private void BtnPermissionDelete_Click(object sender, RoutedEventArgs e)
        {
            DeletePermission();
        }

        private void RadGridUserTable_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
        {
            var user = RadGridUserTable.SelectedItem as User;
            // Only a selected User changes the id; when the selection is cleared, the last id
            // stays in place, and Edit and Delete still use it.
            if (user != null)
                _selectedUserId = user.Id;
        }

        private void RadGridPermissionTable_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
        {
            var permission = RadGridPermissionTable.SelectedItem as Permission;
            if (permission != null)
                _selectedPermissionId = permission.Id;
        }

        private void RadGridUserTable_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var fe = e.OriginalSource as FrameworkElement;
            // ParentOfType finds a GridViewRow only when the double-click landed inside a row, so
            // clicks elsewhere in the grid open no form.
            if (fe != null && fe.ParentOfType<GridViewRow>() != null)
            {
                LoadAddEditUser();
            }
        }

        private void RadGridPermissionTable_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var fe = e.OriginalSource as FrameworkElement;
            if (fe != null && fe.ParentOfType<GridViewRow>() != null)
            {
                LoadAddEditPermission();
            }
        }
    }
}
