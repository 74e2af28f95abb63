/*
 * Adds or edits a user account: username, full name, email, permission group, group lock, enabled
 * flag and password. The constructor fills the permission-group combo and the group-lock list
 * first so PopulateForm can select stored values. It then either loads the user by id or builds a
 * new user with an encrypted default password, and records the action in the user history in both
 * cases. The password is held apart in _passwordStore and is replaced only when the password
 * dialog reports a saved new value. Saving validates the required fields, builds a fresh User from
 * the controls and passes it to SaveOneUser.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using JalnoVio.Authentication;
using JalnoVio.RecordKeeping;
using Xceed.Wpf.Toolkit;

namespace JalnoVio.GUI.UserPermission
{
    public partial class AfUserAddEditForm
    {
        /// <summary>
        /// The User used for the lookup; it stays null on add, and _user holds the loaded record.
        /// </summary>
        private readonly User _existingUserDetailCollection;
        private readonly User _user;
        private int _selectedId;
        private int _loggedInUserId;
        /// <summary>
        /// Password that will be saved; when it is empty at save time, SaveForm falls back to
        /// _user.Password.
        /// </summary>
        private string _passwordStore;
        public AfUserAddEditForm(int userId, int loggedInUser)
        {
            InitializeComponent();
            // Item sources are set before PopulateForm so that assigning SelectedValue there finds
            // matching items.
            CmbPermissionGroup.ItemsSource = GetPermissionGroups();
            RadGroupLocks.ItemsSource = new User().PopulateGroups();
            // Enabled is the default, and for an edit PopulateForm checks the disabled option
            // instead when the stored user is not enabled.
            ChkItemEnabled.IsChecked = true;
            _loggedInUserId = loggedInUser;
            if (userId != -1)
            {
                _selectedId = userId;
                //Get the user data for the record.
                _existingUserDetailCollection = new User();
                _user = _existingUserDetailCollection.CollectOneUser(new User{Id = userId});
                LblUserHeader.Content = "Editing " + _user.FullName;
                Title = "Editing User " + _user.FullName;

                //Record History
                var nUserHistory = new UserActions
                {
                    AfUser = _loggedInUserId,
                    RecordedAction = "Editing user record for user " + _selectedId
                };
                UserActions.RecordUserHistoryAction(nUserHistory);
                
                //update the form with the data.
                PopulateForm();
            }
            else
            {
                _selectedId = -1;
                //Give it a default PW or else it wont save.
                var nPassActions = new PasswordActions();
                // For a new user, _user carries only this encrypted password, which SaveForm uses
                // if no password was entered through the dialog.
                _user = new User { Password = nPassActions.EncryptPassword("DEFAULT_PASSWORD_PLACEHOLDER")};
                LblUserHeader.Content = "Add User";
                Title = "Add New User";
                LblChangePasswordLink.Content = "Click to add password";

                //Record History
                var nUserHistory = new UserActions
                {
                    AfUser = _loggedInUserId,
                    RecordedAction = "Creating new user record"
                };
                UserActions.RecordUserHistoryAction(nUserHistory);
            }
        }
        private void PopulateForm()
        {
            TxtUserName.Text = _user.Username;
            // Keeps the stored password so an edit without a password change saves it back
            // unchanged.
            _passwordStore = _user.Password;
            TxtFullName.Text = _user.FullName;
            TxtEmail.Text = _user.Email;
            CmbPermissionGroup.SelectedValue = _user.PermissionGroup;
            LblDateCreated.Content = _user.DateCreated;
            LblDateLastLogin.Content = _user.LastLogon;
            RadGroupLocks.SelectedValue = _user.GroupLock;
            if (_user.Enabled)
            {
                ChkItemEnabled.IsChecked=true;
            }
            else
            {
                ChkItemDisabled.IsChecked = true;
            }
        }
        private void SaveForm()
        {
            // Covers a new user who never set a password, so the encrypted default is saved.
            if (string.IsNullOrWhiteSpace(_passwordStore))
            {
                _passwordStore = _user.Password;
            }
            // A new User is built from the controls rather than updating _user; Id is -1 on add.
            var nUserDetails = new User
            {
                Id = _selectedId,
                Username = TxtUserName.Text,
                Password = _passwordStore,
                FullName = TxtFullName.Text,
                Email = TxtEmail.Text,
                GroupLock = int.Parse(RadGroupLocks.SelectedValue.ToString()),
                PermissionGroup = int.Parse(CmbPermissionGroup.SelectedValue.ToString()),
                Enabled = ChkItemEnabled.IsChecked.Value,
            };
            _user.SaveOneUser(nUserDetails,_loggedInUserId);
            Close();
        }
        /// <summary>
        /// Maps each permission group's Id to its GroupName for the combo; ToDictionary throws if
        /// two groups share an Id.
        /// </summary>
        public static Dictionary<int, string> GetPermissionGroups()
        {
            //Get the Permission controller.
            var nGroupToAdd = new Permission();
            //Get a Collection all
            var nCollection = nGroupToAdd.CollectAll().ToDictionary(permissiongroup => permissiongroup.Id, permissiongroup => permissiongroup.GroupName);
            return nCollection;
        }
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void BtnSaveClose_Click_1(object sender, RoutedEventArgs e)
        {
            if (ValidateFormEntry())
            {
                SaveForm();
            }
        }
        private void LblChangePasswordLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            using (var nPasswordChange = new AfUserPasswordEntry())
            {
                nPasswordChange.Owner = this;
                nPasswordChange.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                nPasswordChange.ShowDialog();
                // The new password is taken only when it differs from the loaded one and the
                // dialog reports it saved; otherwise _passwordStore and the link text stay as they
                // were.
                if (_user.Password != nPasswordChange.ReturnPassword)
                {
                    if (nPasswordChange.PasswordSaved)
                    {
                        LblChangePasswordLink.Content = "Changes commit on Save";
                        _passwordStore = nPasswordChange.ReturnPassword;
                    }
                }
            }
        }
        /// <summary>
        /// Checks the fields in order and stops at the first problem, showing one message that
        /// names that field; email is only checked for being non-blank.
        /// </summary>
        private bool ValidateFormEntry()
        {
            if (string.IsNullOrWhiteSpace(TxtUserName.Text))
            {
                NotifyInvalidorMissingEntry("User Name");
                return false;
            }
            if (string.IsNullOrWhiteSpace(TxtFullName.Text))
            {
                NotifyInvalidorMissingEntry("Full Name");
                return false;
            }            
            if (string.IsNullOrWhiteSpace(TxtEmail.Text))
            {
                NotifyInvalidorMissingEntry("Email Address");
                return false;
            }            
            if (RadGroupLocks.SelectedValue == null)
            {
                NotifyInvalidorMissingEntry("Group Lock");
                return false;
            }
            if (CmbPermissionGroup.SelectedValue == null)
            {
                NotifyInvalidorMissingEntry("Permission Group");
                return false;
            }
            return true;
        }
        private void NotifyInvalidorMissingEntry(string entry)
        {
            Xceed.Wpf.Toolkit.MessageBox.Show(entry+" is blank or has an incorrect value\n\nPlease check and try again","User Validation",MessageBoxButton.OK,MessageBoxImage.Error,MessageBoxResult.OK);
        }
    }
}
