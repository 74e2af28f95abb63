/*
 * Adds or edits a single group; an id of -1 opens it as a new group. The constructor checks the
 * user's permission and then fills the form. Filling the form first tests for a lock on the
 * record. Either a missing permission or a lock disables Save, which leaves the form read-only.
 * Save validates the input and writes a new GroupItem through GroupData. The record lock is
 * released when the window unloads.
 */
using System.Windows;
using JalnoVio.AssetProcessing;
using JalnoVio.Authentication;
using JalnoVio.GroupProcessing;

namespace JalnoVio.GUI.GroupMgt
{
    /// <summary>
    /// Interaction logic for AfGroupAddEditForm.xaml
    /// </summary>
    public partial class AfGroupAddEditForm
    {
        private readonly int _groupId;
        private GroupItem _groupItem;
        private readonly User _user;
        

        public AfGroupAddEditForm(int groupId, User user)
        {
            InitializeComponent();
            _groupId = groupId;
            _user = user;
           

            // Both steps can only disable Save, never re-enable it, so either one alone keeps the
            // form read-only.
            DefinePermissionOverForm();
            PopulateForm();
        }

        private void PopulateForm()
        {
            TestForLock();

            // The group is loaded even for -1, but its fields are only shown when editing an
            // existing group.
            _groupItem = new GroupData().CollectOneGroup(_groupId, _user);

            if(_groupId != -1)
            {
                TxtGroupName.Text = _groupItem.GroupName;
                TxtGroupAddress.Text = _groupItem.GroupAddress;
                TxtGroupContact.Text = _groupItem.GroupContact;
                TxtGroupTel.Text = _groupItem.GroupContactTel;

                Title = "Editing Group " + _groupItem.GroupName;
                LblHeader.Content = "Editing " + _groupItem.GroupName;

                return;
            }

            Title = "New Group";
            LblHeader.Content = "New Group";
        }

        private void DefinePermissionOverForm()
        {
            // Without permission entry 10 in the user's table, the user can open the form but
            // cannot save.
            if (_user.PermissionTable.Find(x => x.PermissionId.Equals(10)) == null)
            {
                BtnSave.IsEnabled = false;
            }
        }

        private void TestForLock()
        {
            // TestForLock is given this record, the Groups table and the user; when it returns
            // true, Save is disabled.
            if(RecordKeeping.DatabaseLocks.TestForLock(new RecordKeeping.DatabaseLocks
            {
                Record = _groupId,
                Table = RecordKeeping.DatabaseLocks.AfTables.Groups,
                User = _user.Id
            },true,true))
            {
                BtnSave.IsEnabled =  false;
            }
        }

        private void SaveForm()
        {
            if (!ValidateForm()) return;

            // A fresh item is built from the text boxes rather than from the loaded _groupItem, so
            // a -1 id is passed through for a new group.
            var gi = new GroupItem
                        {
                            GroupId = _groupId,
                            GroupName = TxtGroupName.Text,
                            GroupAddress = TxtGroupAddress.Text,
                            GroupContact = TxtGroupContact.Text,
                            GroupContactTel = TxtGroupTel.Text
                        };

            new GroupData().SaveOneGroup(gi, _user);
            Close();
        }

        private bool ValidateForm()
        {
            // Only the name is required; the address, contact and phone may be blank.
            if (string.IsNullOrWhiteSpace(TxtGroupName.Text))
            {
                NotifyInvalidorMissingEntry("Group Name");
                return false;
            }

            return true;
        }

        private void NotifyInvalidorMissingEntry(string entry)
        {
            Xceed.Wpf.Toolkit.MessageBox.Show(entry +
                                              " is blank or has an incorrect value\n\nPlease check and try again",
                                              "Location Validation", MessageBoxButton.OK, MessageBoxImage.Hand,
                                              MessageBoxResult.OK);
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            SaveForm();
        }

        private void Window_Unloaded_1(object sender, RoutedEventArgs e)
        {
            // Unlocks the same record, table and user key on unload, whichever button closed the
            // window.
            RecordKeeping.DatabaseLocks.UnlockRecord(new RecordKeeping.DatabaseLocks
                                                         {
                                                             Record = _groupId,
                                                             Table = RecordKeeping.DatabaseLocks.AfTables.Groups,
                                                             User = _user.Id
                                                         });
        }
    }
}
