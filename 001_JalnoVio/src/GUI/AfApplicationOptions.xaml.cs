/*
 * Options window that lists routes and asset types loaded through ApplicationOptions, adds and
 * deletes them, sets which validations each asset type requires, edits the media store WebDAV
 * address and credentials, renames the sub group label, and edits five custom field names. Each
 * add or delete writes a user history entry and a database contact entry through UserActions, then
 * rebuilds its list from storage. The selection handlers keep the chosen route and type ids in
 * _selectedSubGroup and _selectedType, with -1 meaning none, and the validation check boxes only
 * write to the selected type. Custom field values are bound to a property grid when the window
 * opens and saved to the database configuration when it closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using JalnoVio.AssetProcessing;
using JalnoVio.Authentication;
using static JalnoVio.AssetProcessing.Data;
using JalnoVio.Globals;
using JalnoVio.RecordKeeping;
using Xceed.Wpf.Toolkit;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace JalnoVio.GUI
{
    public partial class AfApplicationOptions
    {
        #region  Fields

        /// <summary>
        /// Logged-in user whose Id tags every history and database contact record written by this
        /// window.
        /// </summary>
        private readonly User _user;
        /// <summary>
        /// Local copy of the asset types from the last PopulateTypeListView; validation edits
        /// update it in place, so reselecting a type shows the new state without reloading.
        /// </summary>
        private List<AssetType> _assetTypes;
        /// <summary>
        /// Id of the selected route, or -1 when no route is selected.
        /// </summary>
        private int _selectedSubGroup = -1;
        /// <summary>
        /// Id of the selected asset type, or -1 when none is selected.
        /// </summary>
        private int _selectedType = -1;
        /// <summary>
        /// Read once in the constructor; PopulateCustomFieldProp indexes it by the five
        /// infracustomfield keys, so each key must be present.
        /// </summary>
        private Dictionary<string, string> _customFields;

        /// <summary>
        /// One check box per AssetValidationRequired value, kept so the handlers can read and set
        /// all of them together.
        /// </summary>
        private List<CheckBox> _assetTypeValidation = new List<CheckBox>();

        /// <summary>
        /// Object shown in the property grid; the grid edits its properties and SaveCustomFieldProp
        /// writes them back when the window closes.
        /// </summary>
        private JalnoVio.Globals.CustomFields _radPropertyGridCustomFields;
        #endregion

        public AfApplicationOptions(User user)
        {
            InitializeComponent();
            _user = user;
            // Must be loaded before PopulateCustomFieldProp at the end of the constructor, which
            // reads from it.
            _customFields = AFWideSettings.ReturnCustomFields();
            PopulateSubGroupsListView();
            PopulateTypeListView();
            PopulateWebDavMediaStoreDetails();
            CreateValidationCheckBoxes();
            UserActions.RecordUserHistoryAction(new UserActions { AfUser = _user.Id, RecordedAction = "Loaded Application Options" });
            SetCustomSubGroup();
            PopulateCustomFieldProp();
        }

        /// <summary>
        /// Applies the configured sub group name to the text box, the route list column header and
        /// the tab header, so routes appear under that name.
        /// </summary>
        private void SetCustomSubGroup()
        {
            var customSubName = AFWideSettings.ReturnDatabaseConfigurationItem("subgroupname");
            TxtCustomSubGrpName.Text = customSubName;
            ListViewRouteColumn.Header = customSubName;
            TabSubGroups.Header = customSubName;
        }

        private void PopulateWebDavMediaStoreDetails()
        {
            TxtWebdavURL.Text = AFWideSettings.MediaStoreUri;
            TxtWebDavUserName.Text = AFWideSettings.MediaStoreCredentials["Username"];
            TxtWebDavPassword.Text = AFWideSettings.MediaStoreCredentials["Password"];
        }

        /// <summary>
        /// A blank address skips the pattern check and is saved as is, so clearing the field clears
        /// the stored address. If storing the settings throws, the exception message is shown
        /// instead of "Saved".
        /// </summary>
        private void SaveWebDavMediaStoreDetails(string webDavUri, string userName, string passWord)
        {
            // Requires an http or https scheme followed by a dotted host, with an optional port
            // and path; IgnoreCase lets the scheme be in any case.
            var r = new Regex(@"^(http|https)\://[a-zA-Z0-9\-\.]+\.[a-zA-Z]{2,3}(:[a-zA-Z0-9]*)?/?([a-zA-Z0-9\-\._\?\,\'/\\\+&amp;%\$#\=~])*$", RegexOptions.IgnoreCase);
            var m = r.Match(webDavUri);

            if (!string.IsNullOrWhiteSpace(webDavUri) && !m.Success)
            {
                MessageBox.Show("URL entered is not a valid URL",
                                    "URL Error", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            try
            {
                AFWideSettings.MediaStoreUri = webDavUri;
                // A new dictionary with exactly the Username and Password keys that
                // PopulateWebDavMediaStoreDetails reads back.
                AFWideSettings.MediaStoreCredentials = new Dictionary<string, string>
                {
                    {"Username", userName},
                    {"Password", passWord}
                };

            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
                return;
            }

            MessageBox.Show("Saved");
        }

        private void BtnWebDavSave_Click(object sender, RoutedEventArgs e)
        {
            SaveWebDavMediaStoreDetails(TxtWebdavURL.Text, TxtWebDavUserName.Text, TxtWebDavPassword.Text);
        }

        private void PopulateSubGroupsListView()
        {
            // Clearing the items drops the selection, and the selection handler then resets
            // _selectedSubGroup to -1.
            ListBoxSubGroups.Items.Clear();
            var routes = new ApplicationOptions().CollectRoutes();

            foreach (var label in routes.Select(r => new Label
                                                         {
                                                             // A Name takes only letters, digits and '_' and must not start
                                                             // with a digit, so other characters are dropped and '_' leads.
                                                             Name = "_" + Regex.Replace(AFWideSettings.ExceptBlanks(r.RouteName), @"[^\p{L}\p{Nd}_]", ""),
                                                             Tag = r.RouteId,
                                                             Content = r.RouteName,
                                                             FontSize = 11
                                                         }))
            {
                ListBoxSubGroups.Items.Add(label);
            }
        }

        private void ListBoxSubGroups_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // When the selection is cleared, for example while the list is rebuilt,
                // SelectedItem is null and the cast throws; the catch then clears the id.
                var selCategory = (Label)ListBoxSubGroups.SelectedItem;
                // Tag holds the RouteId set when the list was built.
                _selectedSubGroup = (int)selCategory.Tag;

            }
            catch (Exception)
            {
                _selectedSubGroup = -1;
            }
        }

        /// <summary>
        /// Asks for a name in a text entry dialog, then adds the route, records it and rebuilds the
        /// list.
        /// </summary>
        private void BtnAddRoute_Click(object sender, RoutedEventArgs e)
        {
            string newGroupName;
            using (var customGroupNameEntry = new GeneralTextEntryDialoge("Custom Group Name", "Please enter the custom group name") { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner })
            {
                customGroupNameEntry.ShowDialog();
                newGroupName = customGroupNameEntry.ReturnString;
            }
            // A null, empty or whitespace-only name adds nothing, for example when the dialog is
            // closed without input.
            if (string.IsNullOrWhiteSpace(newGroupName)) return;

            new ApplicationOptions().AddRoute(new RouteItem { RouteName = newGroupName });
            UserActions.RecordUserHistoryAction(new UserActions { AfUser = _user.Id, RecordedAction = "Added Route " + newGroupName });
            // No new id is taken from AddRoute, so -1 is recorded as the record id.
            UserActions.RecordDatabaseContact(new UserActions { AfRecordId = -1, AfTable = "Routes", AfUser = _user.Id, ChangeType = "Insert", NewData = newGroupName });
            PopulateSubGroupsListView();
        }

        private void BtnDelRoute_Click(object sender, RoutedEventArgs e)
        {
            // Zero or negative means nothing is selected, as after the list is rebuilt.
            if (_selectedSubGroup <= 0) return;
            // Only RouteId is set; it identifies the route to delete.
            new ApplicationOptions().DeleteRoute(new RouteItem { RouteId = _selectedSubGroup });
            UserActions.RecordUserHistoryAction(new UserActions { AfUser = _user.Id, RecordedAction = "Deleted Route " + _selectedSubGroup });
            UserActions.RecordDatabaseContact(new UserActions { AfRecordId = _selectedSubGroup, AfTable = "Routes", AfUser = _user.Id, ChangeType = "Delete", NewData = _selectedSubGroup.ToString() });
            PopulateSubGroupsListView();
        }

        private void PopulateTypeListView()
        {
            ListBoxAssetTypes.Items.Clear();
            // Replacing the list drops nothing unsaved, because each validation edit is stored as
            // it is made.
            _assetTypes = new ApplicationOptions().CollectTypes();

            foreach (var label in _assetTypes.Select(t => new Label
                                                              {
                                                                  Name = "_" + Regex.Replace(AFWideSettings.ExceptBlanks(t.TypeName), @"[^\p{L}\p{Nd}_]", ""),
                                                                  Tag = t.TypeId,
                                                                  Content = t.TypeName,
                                                                  FontSize = 11
                                                              }))
            {
                ListBoxAssetTypes.Items.Add(label);
            }

        }

        /// <summary>
        /// Called once from the constructor. Builds one check box per AssetValidationRequired value
        /// in enum order; its Name is "ChkAssetType" plus the value name, which
        /// PopulateValidationCheckboxes matches, and its Tag is the enum value itself.
        /// </summary>
        private void CreateValidationCheckBoxes()
        {
            AssetTypeValidationStack.Children.Clear();

            foreach (AssetValidationRequired type in Enum.GetValues(typeof(AssetValidationRequired)))
            {
                var cb = new CheckBox
                             {
                                 Name = @"ChkAssetType" + type,
                                 Content = AFWideSettings.InsertSpaceOnUpperCase(type.ToString()),
                                 Tag = type,
                                 IsChecked = false
                             };
                cb.Click += AssetTypeValidationCheckChanged;

                _assetTypeValidation.Add(cb);

                AssetTypeValidationStack.Children.Add(cb);
            }
        }

        /// <summary>
        /// Runs on each check box click and rewrites the selected type's whole validation set from
        /// the current check states, rather than toggling a single value.
        /// </summary>
        private void AssetTypeValidationCheckChanged(object sender, RoutedEventArgs e)
        {
            // With no type selected, the click only changes the box and nothing is stored.
            if (_selectedType <= 0) return;

            if (!(e.Source is CheckBox cb) || cb.Name == null) return;

            // Tag.ToString() gives the enum name, which Enum.Parse on the next line turns back
            // into the value.
            var asTypeValidation = _assetTypeValidation.Where(checkBox => checkBox.IsChecked == true).Select(checkBox => checkBox.Tag.ToString()).ToList(); 
            var asEnumValidation = asTypeValidation.Select(x => (AssetValidationRequired)Enum.Parse(typeof(AssetValidationRequired), x)).ToList();

            var sb = new StringBuilder();
            // Joins the names with commas and then removes the trailing comma: checked values A
            // and B give "A,B". With nothing checked the text stays empty.
            if (asEnumValidation.Count != 0)
            {
                foreach (var eachEnum in asEnumValidation)
                {
                    sb.Append(eachEnum);
                    sb.Append(",");
                }
                sb.Remove(sb.Length - 1, 1);
            }

            // Empty text is stored as null, which PopulateValidationCheckboxes reads as no
            // validation.
            _assetTypes[_assetTypes.FindIndex(x => x.TypeId.Equals(_selectedType))].TypeValidation = string.IsNullOrWhiteSpace(sb.ToString()) ? null : sb.ToString();
            // The local copy gets the comma text and storage gets the enum list, so both hold the
            // same set.
            new ApplicationOptions().SaveTypeValidationFields(asEnumValidation, _selectedType);
        }

        /// <summary>
        /// Shows the stored validation of the selected type: every box is cleared first, then the
        /// boxes named in the type's comma list are checked.
        /// </summary>
        private void PopulateValidationCheckboxes()
        {
            if (_selectedType == -1) return;
            
            foreach (var checkBox in _assetTypeValidation)
            {
                checkBox.IsChecked = false;

                // The AssetType and Location boxes are disabled once any type is selected, so they
                // cannot be clicked, though their checked state still follows the stored list.
                if (checkBox.Name == "ChkAssetTypeAssetType") checkBox.IsEnabled = false;
                if (checkBox.Name == "ChkAssetTypeLocation") checkBox.IsEnabled = false;
            }

            var typeIndex = _assetTypes.FindIndex(x => x.TypeId.Equals(_selectedType));
            if (typeIndex == -1) return;

            var assetRow = _assetTypes[typeIndex];
            var assetRowValidation = assetRow.TypeValidation;
            // Null means no validation is stored, so all boxes stay cleared.
            if (assetRowValidation == null) return;

            var asTypeValidation = assetRowValidation.Split(',').ToList();

            if (asTypeValidation.Count == 0) return;

            //translate the text values into enums
            var asEnumValidation = asTypeValidation.Select(x => (AssetValidationRequired) Enum.Parse(typeof(AssetValidationRequired), x)).ToList();

            foreach (var checkBox in _assetTypeValidation)
            {
                checkBox.IsChecked = false;
                // Tag holds the boxed enum value, so Equals compares it directly with each parsed
                // value.
                if (asEnumValidation.FindIndex(x => x.Equals(checkBox.Tag)) != -1)
                {
                    checkBox.IsChecked = true;
                }
            }

        }

        private void ListBoxAssetTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The same null selection case as for sub groups; the id is cleared, so no type
                // that is not selected is changed.
                var selCategory = (Label)ListBoxAssetTypes.SelectedItem;
                _selectedType = (int)selCategory.Tag;
            }
            catch (Exception)
            {
                _selectedType = -1;
            }

            // Runs even after the id is cleared; PopulateValidationCheckboxes then returns without
            // touching the boxes.
            PopulateValidationCheckboxes();
        }

        /// <summary>
        /// Same flow as adding a route: the name comes from a dialog, a blank name is ignored, and
        /// the type list is rebuilt afterwards.
        /// </summary>
        private void BtnAddType_Click(object sender, RoutedEventArgs e)
        {
            string newTypeName;
            using (var assetTypeEntry = new GeneralTextEntryDialoge("New Type", "Please Enter the New Asset Type") { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner })
            {
                assetTypeEntry.ShowDialog();
                newTypeName = assetTypeEntry.ReturnString;
            }
            if (string.IsNullOrWhiteSpace(newTypeName)) return;

            new ApplicationOptions().AddType(new AssetType { TypeName = newTypeName });
            UserActions.RecordUserHistoryAction(new UserActions { AfUser = _user.Id, RecordedAction = "Added Type " + newTypeName});
            // As with routes, -1 is recorded because no new id is taken from AddType.
            UserActions.RecordDatabaseContact(new UserActions { AfRecordId = -1, AfTable = "AssetTypes", AfUser = _user.Id, ChangeType = "Insert", NewData = newTypeName });
            PopulateTypeListView();
        }

        private void BtnDelType_Click(object sender, RoutedEventArgs e)
        {
            // Zero or negative means no type is selected.
            if (_selectedType <= 0) return;
            new ApplicationOptions().DeleteType(new AssetType { TypeId = _selectedType });
            UserActions.RecordUserHistoryAction(new UserActions { AfUser = _user.Id, RecordedAction = "Deleted Type " + _selectedType });
            UserActions.RecordDatabaseContact(new UserActions { AfRecordId = _selectedType, AfTable = "AssetTypes", AfUser = _user.Id, ChangeType = "Delete", NewData = _selectedType.ToString() });
            PopulateTypeListView();
        }

        /// <summary>
        /// Hides the grid's search box and gives the grid a CustomFields object filled from the
        /// five keys; a missing key makes the dictionary indexer throw KeyNotFoundException.
        /// </summary>
        private void PopulateCustomFieldProp()
        {
            RadCustomFieldsProp.SearchBoxVisibility = Visibility.Hidden;
            _radPropertyGridCustomFields = new JalnoVio.Globals.CustomFields
                                               {
                                                   infracustomfield1 = _customFields["infracustomfield1"],
                                                   infracustomfield2 = _customFields["infracustomfield2"],
                                                   infracustomfield3 = _customFields["infracustomfield3"],
                                                   infracustomfield4 = _customFields["infracustomfield4"],
                                                   infracustomfield5 = _customFields["infracustomfield5"]
                                               };

            RadCustomFieldsProp.Item = _radPropertyGridCustomFields;
        }

        /// <summary>
        /// Writes all five values back under the same keys, whether or not they were changed.
        /// </summary>
        private void SaveCustomFieldProp()
        {
            AFWideSettings.SaveDatabaseConfigurationItem("infracustomfield1", _radPropertyGridCustomFields.infracustomfield1);
            AFWideSettings.SaveDatabaseConfigurationItem("infracustomfield2", _radPropertyGridCustomFields.infracustomfield2);
            AFWideSettings.SaveDatabaseConfigurationItem("infracustomfield3", _radPropertyGridCustomFields.infracustomfield3);
            AFWideSettings.SaveDatabaseConfigurationItem("infracustomfield4", _radPropertyGridCustomFields.infracustomfield4);
            AFWideSettings.SaveDatabaseConfigurationItem("infracustomfield5", _radPropertyGridCustomFields.infracustomfield5);
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Tests the details as currently typed without saving them; the boolean from TestWebDavPut
        /// chooses which message is shown.
        /// </summary>
        private void BtnWebDavTest_Click_1(object sender, RoutedEventArgs e)
        {
            var tw = new Media();
            MessageBox.Show(tw.TestWebDavPut(TxtWebdavURL.Text, TxtWebDavUserName.Text, TxtWebDavPassword.Text)
                ? "The media store accepted a test file" : "The media store could not be used with these details",
                "WebDAV Test", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// A blank name is ignored. Otherwise it is saved and applied to the headers at once
        /// through SetCustomSubGroup.
        /// </summary>
        private void BtnCustomSubGroupSet_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(TxtCustomSubGrpName.Text)) return;
            AFWideSettings.SaveDatabaseConfigurationItem("subgroupname", TxtCustomSubGrpName.Text);
            SetCustomSubGroup();
            MessageBox.Show("New Sub Group Name Set", "Custom Sub Groups", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void ClosingRoutine()
        {
            SaveCustomFieldProp();
        }

        /// <summary>
        /// Saving on Closing stores the custom field edits however the window is closed, whether
        /// through the Close button or the title bar.
        /// </summary>
        private void AfApplicationOptions_OnClosing(object sender, CancelEventArgs e)
        {
            ClosingRoutine();
        }
    }
}
