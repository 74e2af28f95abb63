/*
 * Creates or edits a permission group: its name, description and the permissions ticked among menu
 * and function checkboxes. The constructor chooses between add (id -1) and edit. For an edit it
 * loads the group and its current permission rows before CreatePermissionItems runs, because that
 * method needs them to tick existing entries. Each permission from CollectAllPermissions becomes a
 * checkbox whose Tag holds its id, kept in _permissions. On save the ticked ids are joined into a
 * comma-separated list and passed to SaveOne with the text fields and the group id.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using JalnoVio.Authentication;

namespace JalnoVio.GUI.UserPermission
{
    public partial class AfPermissionAddEditForm
    {
        private readonly int _permissionId;
        private  int _loggedInUserId;
        /// <summary>
        /// Every checkbox created, including any whose Type is neither Menu nor Function and so is
        /// never shown; all of them are read on save.
        /// </summary>
        private readonly List<CheckBox> _permissions = new List<CheckBox>();
        /// <summary>
        /// Loaded only for an edit and null on add, which is why the matching loop below sits
        /// behind the -1 check.
        /// </summary>
        private readonly List<PermissionTable> _permissionTable;
        private readonly Permission _permission;
        public AfPermissionAddEditForm(int permissionId, int loggedInUserId)
        {
            InitializeComponent();
            _permissionId = permissionId;
            _loggedInUserId = loggedInUserId;
            if (_permissionId==-1)
            {
                //It's an add.
                LblPermissionHeader.Content = "New Permission Group";
                Title = "Creating New Permission";
            }
            else
            {
                //It's an edit, so get the record.
                _permissionTable = new Permission().CollectPermissionTableOneUser(_permissionId);
                _permission = new Permission().CollectOne(_permissionId, _loggedInUserId);

                LblPermissionHeader.Content = "Editing "+_permission.GroupName;
                Title = "Editing Permission "+_permission.GroupName;

                TxtGroupName.Text = _permission.GroupName;
                TxtGroupDesc.Text = _permission.Description;
                // The group named Administration is locked: its name, description and both lists
                // can't be changed here, though Save still submits it.
                if (_permission.GroupName == "Administration")
                {
                    TxtGroupName.IsReadOnly = true;
                    TxtGroupDesc.IsReadOnly = true;
                    ListViewFunctions.IsEnabled = false;
                    ListViewMenu.IsEnabled = false;
                }
            }
            CreatePermissionItems();
        }
        private void CreatePermissionItems()
        {
            //Create the items to show for a new permission group.
            var nCollector = new Permission();
            var nCollection = nCollector.CollectAllPermissions();
            foreach (var permission in nCollection)
            {
                // Name is matched against the existing permission rows when editing, and Tag
                // carries the id that is saved.
                var nPermission = new CheckBox { Name = permission.Name, Content = permission.GuiName, Tag = permission.PermissionId, IsChecked = false };
                switch (permission.Type)
                {
                    case "Menu":
                        ListViewMenu.Items.Add(nPermission);
                        break;
                    case "Function":
                        ListViewFunctions.Items.Add(nPermission);
                        break;
                }
                _permissions.Add(nPermission);
                if (_permissionId!=-1)
                {
                    //populate any existing items that are already for that permission.
                    foreach (var menuButton in _permissions)
                    {
                        if (_permissionTable.Find(x => x.Name == menuButton.Name) != null)
                        {
                            menuButton.IsChecked = true;
                        }
                    }
                }
            }
        }
        private void BtnSaveClose_Click(object sender, RoutedEventArgs e)
        {
            var nPermissions = new StringBuilder();
            foreach (var menuButton in _permissions)
            {
                if (menuButton.IsChecked.Value)
                {
                    nPermissions.Append(menuButton.Tag);
                    nPermissions.Append(",");
                }
            }
            var nPermissionLine = nPermissions.ToString();
            // Drops the trailing comma: with ids 3 and 7 ticked the builder holds "3,7," and "3,7"
            // is saved; with none ticked the list is empty.
            if (nPermissionLine.EndsWith(","))
            {
                nPermissionLine = nPermissionLine.Remove(nPermissionLine.Length - 1);
            }
            // Id stays -1 for a new group and is passed to SaveOne unchanged.
            var nPermissionChanges = new Permission
            {
                Description = TxtGroupDesc.Text,
                GroupName = TxtGroupName.Text,
                Id = _permissionId,
                PermissionLinkList = nPermissionLine
            };
            var nPermissionToSave = new Permission();
            nPermissionToSave.SaveOne(nPermissionChanges, _loggedInUserId);
            Close();
        }
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
