/*
 * Runs a window for creating or editing one asset record, with its media files and its links to
 * other assets. The constructor applies permission gating and then starts loading. An asset id of
 * -1 sets up an empty form for a new asset. Any other id makes the form wait for the
 * AssetCollected event, whose handler fills the controls, tests for a lock, sets _formLoaded and
 * fills the relational grid. Selection handlers do nothing until _formLoaded is set. Saving checks
 * the fields against the selected type's rules, builds an AssetItem from the controls and the
 * media and link id strings kept on _assetData, and closes the window, which also releases the
 * record lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using JalnoVio.AssetProcessing;
using JalnoVio.Authentication;
using JalnoVio.LocationProcessing;
using JalnoVio.RecordKeeping;
using Microsoft.Win32;

namespace JalnoVio.GUI.AssetMgt
{
    /// <summary>
    ///     Interaction logic for AfAssetAddEditForm.xaml
    /// </summary>
    public partial class AfAssetAddEditForm : IDisposable
    {
        /// <summary>
        /// -1 means a new asset. It picks the branch in PopulateFromData and is written as the
        /// AssetId on save.
        /// </summary>
        private readonly int _assetId;
        private readonly User _user;
        /// <summary>
        /// Used to fill the location list for a new asset, as the fallback location on save, and
        /// for forms opened from the relational grid.
        /// </summary>
        private readonly int _groupId;
        /// <summary>
        /// Gateway id handed to the infrastructure view. It is set from the loaded asset and from
        /// each non-null gateway selection, and stays 0 for a new asset until a gateway is picked.
        /// </summary>
        private int _infrastructureId;
        /// <summary>
        /// Null for a new asset and until AssetCollected fires. The media and link handlers read
        /// and update its comma id strings, which SaveFormData then persists.
        /// </summary>
        private AssetLinked _assetData;
        private Data _assetCollectionClass;
        /// <summary>
        /// Stays false while controls are filled in code, so the location and gateway selection
        /// handlers ignore the changes this causes.
        /// </summary>
        private bool _formLoaded;
        /// <summary>
        /// Replaced by a new Media object on each reload, preview and download.
        /// </summary>
        private Media _assetMedia;
        /// <summary>
        /// Set only by SaveFormData, together with UpdatedAsset, so a caller can read both after
        /// the window closes.
        /// </summary>
        public bool AssetChanged;

        /// <summary>
        /// Set from the grid selection and reset to -1 after each add or remove of a link.
        /// </summary>
        private int _selectedRelationalAssetId;

        public AssetItem UpdatedAsset;

        /// <summary>
        /// Each new form overwrites this, including forms opened from the relational grid, so it
        /// holds the most recently built form.
        /// </summary>
        internal static AfAssetAddEditForm AssetForm;

        public AfAssetAddEditForm(int assetId, User user, int groupId)
        {
            // Must run first, because every later step touches named controls or XAML resources.
            this.InitializeComponent();

            AssetForm = this;

            _assetId = assetId;
            _user = user;
            _groupId = groupId;

            // Gating runs before loading, so the lock test that runs later can only disable
            // further controls, never re-enable them.
            DefinePermissionOverForm();

            PopulateFromData();

            // Runs for a new asset too, with id -1. The media tab is already disabled in that
            // case.
            PopulateMedia();

            DefineCustomFields();
        }


        /// <summary>
        /// Without permission id 8 in the user's table, every editing control is disabled and the
        /// form becomes read-only.
        /// </summary>
        private void DefinePermissionOverForm()
        {
            if (_user.PermissionTable.Find(x => x.PermissionId.Equals(8)) == null)
            {
                BtnSave.IsEnabled = false;
                ComboLocation.IsEnabled = false;
                ComboType.IsEnabled = false;
                BtnUpload.IsEnabled = false;
                BtnDelete.IsEnabled = false;
                BtnAddRelationalAsset.IsEnabled = false;
                BtnRemoveRelationalAsset.IsEnabled = false;
            }

            // With no media store address configured, the media tab is disabled whatever the
            // permissions.
            if (string.IsNullOrEmpty(Globals.AFWideSettings.MediaStoreUri))
            {
                Media.IsEnabled = false;
            }
        }

        private void PopulateFromData()
        {
            _assetCollectionClass = new Data();

            // -1 selects new-asset mode: no data is fetched and no AssetCollected event is
            // awaited.
            if (_assetId == -1)
            {
                LblHeader.Content = "Creating New Asset";
                Title = "New Asset";

                // After the group name, the location provider's parameters are replaced with this
                // group's id and refreshed, so the location combo offers only this group's
                // locations.
                LblGroup.Content = _assetCollectionClass.CollectOneGroup(_groupId).GroupName;

                ((ObjectDataProvider)(this.FindResource("RadComboLocationSelect"))).MethodParameters.Clear();
              ((ObjectDataProvider)(this.FindResource("RadComboLocationSelect"))).MethodParameters.Add(_groupId);
              ((ObjectDataProvider)(this.FindResource("RadComboLocationSelect"))).Refresh();


                Media.IsEnabled = false;
                // Copying needs _assetData, which stays null for a new asset.
                BtnCopyData.IsEnabled = false;

                // Set here straight away, because in this mode no AssetCollected callback follows
                // to set it.
                _formLoaded = true;

                return;
            }

            // The handler is attached before the request, so the event is caught whether
            // CollectOneAsset raises it during the call or later.
            _assetCollectionClass.AssetCollected += AssetCollectionAssetCollected;

            _assetCollectionClass.CollectOneAsset(_assetId, _user.Id);
        }

        private void PopulateMedia()
        {
            // A fresh Media object and a fresh subscription on each reload, so earlier objects do
            // not feed this list again.
            _assetMedia = new Media();

            _assetMedia.assetMedia += PopulateMediaListen;


            _assetMedia.CollectMediaForAsset(_assetId);
        }

        private void PopulateMediaListen(List<AssetMedia> assetMediaList, EventArgs e)
        {
            // Clears the list and re-enables its controls before each reload, so a reload after an
            // upload or delete starts from a fresh state. Delete follows Upload, which the
            // permission and lock tests may have turned off.
            ListViewMedia.Items.Clear();
            ListViewMedia.IsEnabled = true;
            BtnDownload.IsEnabled = true;
            BtnDelete.IsEnabled = BtnUpload.IsEnabled;

            // No media, or a null list, leaves the list and the download and delete buttons
            // disabled, so there is nothing to act on. An empty list read from the store also
            // clears the media id list kept on the asset record, as after deleting the last item.
            if (assetMediaList == null || assetMediaList.Count == 0)
            {
                if (_assetData != null && assetMediaList != null && !string.IsNullOrEmpty(Globals.AFWideSettings.MediaStoreUri))
                    _assetData.AssetItems.AssetMedia = null;
                ListViewMedia.IsEnabled = false;
                BtnDownload.IsEnabled = false;
                BtnDelete.IsEnabled = false;

                return;
            }

            // Display numbering starts at 1 and follows the list order.
            var counter = 1;

            try
            {
                foreach (var assetMedia in assetMediaList)
                {
                    // The part after the first '~' is shown. For example, "12~photo.jpg" becomes
                    // "1 : photo.jpg". A name with no '~' makes the index throw, and the catch
                    // below reports it.
                    var mediaName = assetMedia.FileName.Split('~');

                    // The Tag keeps the full stored name, which preview, download and delete pass
                    // back to Media.
                    var label = new Label {Tag = assetMedia.FileName};

                    label.Content = counter + " : " + mediaName[1];

                    ListViewMedia.Items.Add(label);

                    counter++;
                }

                // Builds the media id list. For example, ids 4 and 9 give "4,9," and then "4,9"
                // once the trailing comma is removed. The list is known to be non-empty here, so
                // the removal always has a comma to drop.
                var sb = new StringBuilder();
                foreach (var ai in assetMediaList)
                {
                    sb.Append(ai.MediaId);
                    sb.Append(",");
                }
                sb.Remove(sb.Length - 1, 1);
                string mediaLinked = sb.ToString();
                // The string is only replaced when it changed. SaveFormData carries it into the
                // saved AssetItem.
                if (_assetData != null)
                    if (!mediaLinked.Equals(_assetData.AssetItems.AssetMedia))
                        _assetData.AssetItems.AssetMedia = mediaLinked;
            }
            catch (Exception ex)
            {
                // Any failure shows its message. Items already added to the list stay there.
                Xceed.Wpf.Toolkit.MessageBox.Show(ex.Message);
            }
        }

        private void DefineCustomFields()
        {
            // The label text comes from the database setting "subgroupname" and is reused as the
            // header of the matching column.
            CustomsubgroupnameLbl.Content = Globals.AFWideSettings.ReturnDatabaseConfigurationItem("subgroupname");
            Customsubgroupname.Header = CustomsubgroupnameLbl.Content;
        }

        private void PopulateRelationalAssetsGrid()
        {
            // Clearing the source first makes the grid rebind even when a list of the same shape
            // is assigned again.
            RadGridAssetTableRelational.ItemsSource = null;

            // Built from the current _assetData, so this only runs once an asset has loaded.
            var assetRelational = new Relational(_assetData, _user);

            var relationalDataList = assetRelational.CollectRelationalAssetsByAsset();

            // No relational data clears the stored link string to null and leaves the grid empty.
            if (relationalDataList == null)
            {
                _assetData.AssetItems.AssetsLinked = null;
                return;
            }

            // Entries without AssetItems are left out, both from the display and from the id list
            // built below.
            var displayAssets = relationalDataList.Where(assetLinked => assetLinked.AssetItems != null).ToList();

            RadGridAssetTableRelational.ItemsSource = displayAssets;

            // Rebuilds the comma list of linked asset ids, such as "3,17", and writes it back only
            // when it differs from the current one. With no asset left to show the list is empty.
            var sb = new StringBuilder();
            foreach (var ai in displayAssets)
            {
                if (ai.AssetItems != null)
                {
                    sb.Append(ai.AssetItems.AssetId);
                    sb.Append(",");
                }
            }
            if (sb.Length > 0) sb.Remove(sb.Length - 1, 1);
            var assetLinkedList = sb.ToString();
            if (_assetData != null)
                if (!assetLinkedList.Equals(_assetData.AssetItems.AssetsLinked))
                    _assetData.AssetItems.AssetsLinked = assetLinkedList;

        }

        private void TestForLocks()
        {
            // If TestForLock returns true for this asset, user and table, the same editing
            // controls as in the permission check are disabled.
            if (DatabaseLocks.TestForLock(new DatabaseLocks {Record = _assetId, User = _user.Id, Table = DatabaseLocks.AfTables.Assets}, true, true))
            {
                BtnSave.IsEnabled = false;
                ComboLocation.IsEnabled = false;
                ComboType.IsEnabled = false;
                BtnUpload.IsEnabled = false;
                BtnAddRelationalAsset.IsEnabled = false;
                BtnRemoveRelationalAsset.IsEnabled = false;
                BtnDelete.IsEnabled = false;
            }
        }
                

        private void AssetCollectionAssetCollected(AssetLinked assetLinked, EventArgs e)
        {
            // From here on, the media and link handlers and SaveFormData work on this loaded
            // record.
            _assetData = assetLinked;

            _infrastructureId = assetLinked.AssetItems.AssetInfrastructureId;

            ((ObjectDataProvider)(this.FindResource("RadComboLocationSelect"))).MethodParameters.Clear();
            ((ObjectDataProvider)(this.FindResource("RadComboLocationSelect"))).MethodParameters.Add(_assetData.GroupItems.GroupId);
            ((ObjectDataProvider)(this.FindResource("RadComboLocationSelect"))).Refresh();

            ((ObjectDataProvider)(this.FindResource("RadComboGatewaySelect"))).MethodParameters.Clear();
            ((ObjectDataProvider)(this.FindResource("RadComboGatewaySelect"))).MethodParameters.Add(_assetData.LocationItems.LocationId);
            ((ObjectDataProvider)(this.FindResource("RadComboGatewaySelect"))).Refresh();

            // Just before this, the location provider was reloaded for the asset's group and the
            // gateway provider for its location, so both lists are current before the selected
            // values below are set.
            LblGroup.Content = _assetData.GroupItems.GroupName;

            // Setting this can raise ComboLocation_SelectionChanged, which returns early because
            // _formLoaded is still false.
            ComboLocation.SelectedValue = _assetData.LocationItems.LocationId;
            TxtCommonName.Text = _assetData.AssetItems.AssetCommonName;
            TxtSystemName.Text = _assetData.AssetItems.AssetCode;
            TxtSerialNumber.Text = _assetData.AssetItems.AssetSerial;
            ComboType.SelectedValue = _assetData.AssetTypes.TypeId;
            TxtMake.Text = _assetData.AssetItems.AssetMake;
            TxtModel.Text = _assetData.AssetItems.AssetModel;
            TxtMac.Text = _assetData.AssetItems.AssetMac;
            TxtInternalLocation.Text = _assetData.AssetItems.AssetInternalLocation;
            LblRoute.Content = _assetData.RouteItems.RouteName;
            LblCat.Content = _assetData.LocationItems.LocationCategory;
            TxtContactName.Text = _assetData.LocationItems.LocationContactName;
            TxtContactNumber.Text = _assetData.LocationItems.LocationTel;
            TxtContactAddress.Text = _assetData.LocationItems.LocationAddress;
            TxtContactPostCode.Text = _assetData.LocationItems.LocationPostCode;

            TxtNotes.Text = _assetData.AssetItems.AssetNotes;

            // The gateway selection handler is likewise ignored at this point.
            ComboGateway.SelectedValue = _assetData.AssetItems.AssetInfrastructureId;

            // Tested after the fields are filled, so a locked record is still shown, but
            // read-only.
            TestForLocks();

            LblHeader.Content = "Editing Asset " + _assetData.AssetItems.AssetCommonName;
            Title = "Editing Asset";

            // Set only after all controls are filled, so only later changes made by the user reach
            // the selection handlers.
            _formLoaded = true;

            // Runs last, because the grid needs _assetData.
            PopulateRelationalAssetsGrid();
        }

        private void SaveFormData()
        {
            // With no gateway selected, 0 is saved.
            var gateway = ComboGateway.SelectedValue == null ? 0 : int.Parse(ComboGateway.SelectedValue.ToString());

            // With no location selected, the first location key for the group is used, or 0 if the
            // group has none.
            var locationId = ComboLocation.SelectedValue == null ?  new Data().GetLocations(_groupId).Select(kvp => kvp.Key).FirstOrDefault() : int.Parse(ComboLocation.SelectedValue.ToString());


            // AssetType parses the type selection, which ValidateFormEntry has already required.
            // Media and link strings are carried over only for an existing asset; a new one starts
            // with neither.
            var assetUpdate = new AssetItem
                {
                    AssetLocation = locationId,
                    AssetCommonName = TxtCommonName.Text,
                    AssetCode = TxtSystemName.Text,
                    AssetSerial = TxtSerialNumber.Text,
                    AssetType = int.Parse(ComboType.SelectedValue.ToString()),
                    AssetMake = TxtMake.Text,
                    AssetModel = TxtModel.Text,
                    AssetMac = TxtMac.Text,
                    AssetInternalLocation = TxtInternalLocation.Text,
                    AssetNotes = TxtNotes.Text,
                    AssetId = _assetId,
                    AssetInfrastructureId = gateway,
                    AssetMedia = _assetId != -1 ? _assetData.AssetItems.AssetMedia : null,
                    AssetsLinked = _assetId != -1 ? _assetData.AssetItems.AssetsLinked : null
                };


            // The save happens before the flags are set and the window closes, so a caller that
            // sees AssetChanged finds UpdatedAsset filled in.
            _assetCollectionClass.SaveOneAsset(assetUpdate, _user.Id);

            AssetChanged = true;

            UpdatedAsset = assetUpdate;

            // Closing raises Unloaded, which releases the record lock.
            Close();
        }


        private bool ValidateFormEntry()
        {
            //Check if asset type has validation required items

            var assetType =
                new Data().CollectTypes().Find(x => x.TypeId.Equals(ComboType.SelectedValue));

            // A type that is missing or matches no known type fails straight away, whatever rules
            // exist.
            if (assetType == null)
            {
                NotifyInvalidorMissingEntry("Asset Type");

                return false;
            }

            // A type with no validation string needs no further checks.
            if (assetType.TypeValidation == null)
            {
                return true;
            }

            // TypeValidation is a comma list of enum names, such as "CommonName,Make", which
            // yields two checks. Enum.Parse throws for a name that is not in the enum.
            var validatedBits = assetType.TypeValidation.Split(',').ToList();
            var validationItems = validatedBits.Select(x => (Data.AssetValidationRequired)Enum.Parse(typeof(Data.AssetValidationRequired), x)).ToList();

            // Checks run in listed order. The first failure shows one message and returns false.
            foreach (var item in validationItems)
            {
                switch (item)
                {
                    case Data.AssetValidationRequired.AssetType:
                        if (ComboType.SelectedValue == null)
                        {
                            NotifyInvalidorMissingEntry("Asset Type");

                            return false;
                        }
                        break;
                    case Data.AssetValidationRequired.CommonName:

                        // Whitespace-only text counts as blank, here and in the other text checks.
                        if (string.IsNullOrWhiteSpace(TxtCommonName.Text))
                        {
                            NotifyInvalidorMissingEntry("Common Name");

                            return false;
                        }
                        break;
                    case Data.AssetValidationRequired.Gateway:

                        if (ComboGateway.SelectedValue == null)
                        {
                            NotifyInvalidorMissingEntry("Gateway");

                            return false;
                        }
                        break;
                    case Data.AssetValidationRequired.InternalLocation:
                        if (string.IsNullOrWhiteSpace(TxtInternalLocation.Text))
                        {
                            NotifyInvalidorMissingEntry("Internal Location");

                            return false;
                        }
                        break;
                    case Data.AssetValidationRequired.Location:
                        if (ComboLocation.SelectedValue == null)
                        {
                            NotifyInvalidorMissingEntry("Location");

                            return false;
                        }
                        break;
                    case Data.AssetValidationRequired.Make:
                        if (string.IsNullOrWhiteSpace(TxtMake.Text))
                        {
                            NotifyInvalidorMissingEntry("Make");

                            return false;
                        }
                        break;
                    case Data.AssetValidationRequired.Model:
                        if (string.IsNullOrWhiteSpace(TxtModel.Text))
                        {
                            NotifyInvalidorMissingEntry("Model");

                            return false;
                        }
                        break;
                    case Data.AssetValidationRequired.SerialNumber:
                        if (string.IsNullOrWhiteSpace(TxtSerialNumber.Text))
                        {
                            NotifyInvalidorMissingEntry("Serial Number");

                            return false;
                        }
                        break;
                    case Data.AssetValidationRequired.SystemName:
                        if (string.IsNullOrWhiteSpace(TxtSystemName.Text))
                        {
                            NotifyInvalidorMissingEntry("System Name");

                            return false;
                        }
                        break;
                }
            }

            return true;
        }

        private void NotifyInvalidorMissingEntry(string entry)
        {
            // The message names the failing field, for example "Make is blank or has an incorrect
            // value".
            Xceed.Wpf.Toolkit.MessageBox.Show(entry + " is blank or has an incorrect value\n\nPlease check and try again",
                                              "Asset Validation",
                                              MessageBoxButton.OK,
                                              MessageBoxImage.Error,
                                              MessageBoxResult.OK);
        }


        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is saved and the window stays open while validation fails.
            if (!ValidateFormEntry())
                return;

            SaveFormData();
        }

        private void ComboLocation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores the change while controls are filled in code at load time.
            if (!_formLoaded)
                return;

            // Location fields are refreshed from the newly selected location rather than from the
            // loaded asset.
            var locationItem = _assetCollectionClass.CollectOneLocation(int.Parse(ComboLocation.SelectedValue.ToString()));

            LblCat.Content = locationItem.LocationCategory;
            TxtContactName.Text = locationItem.LocationContactName;
            TxtContactNumber.Text = locationItem.LocationTel;
            TxtContactAddress.Text = locationItem.LocationAddress;
            TxtContactPostCode.Text = locationItem.LocationPostCode;

            var routeUpdate = _assetCollectionClass.CollectOneRoute(locationItem.LocationRoute);
            // The route is looked up through the location's route id. The gateway provider is then
            // reloaded for the new location id.
            LblRoute.Content = routeUpdate.RouteName;

            ((ObjectDataProvider)(this.FindResource("RadComboGatewaySelect"))).MethodParameters.Clear();
            ((ObjectDataProvider)(this.FindResource("RadComboGatewaySelect"))).MethodParameters.Add(ComboLocation.SelectedValue);
            ((ObjectDataProvider)(this.FindResource("RadComboGatewaySelect"))).Refresh();

            // For an existing asset, the new location is also written into the loaded record, both
            // on its location part and on the asset's own field.
            if (_assetData != null)
            {
                _assetData.LocationItems.LocationId = int.Parse(ComboLocation.SelectedValue.ToString());
                _assetData.AssetItems.AssetLocation = int.Parse(ComboLocation.SelectedValue.ToString());
            }
        }

        private void AssetAddEditForm_Unloaded(object sender, RoutedEventArgs e)
        {
            // Releases the lock for this record, user and table whenever the window unloads,
            // including for a new asset, whose record id is -1.
            DatabaseLocks.UnlockRecord(new DatabaseLocks { Record = _assetId, User = _user.Id, Table = DatabaseLocks.AfTables.Assets });
        }

        private void ComboGateway_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_formLoaded)
                return;

            // A null selection, for example while the gateway list reloads, keeps the previous id.
            if (ComboGateway.SelectedValue == null)
                return;

            _infrastructureId = int.Parse(ComboGateway.SelectedValue.ToString());
        }


        private void LblLoadInfrastructureView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Opens as a modal window centred on the main window, using whatever gateway id is
            // current.
            var infrastructureView = new AfAssetInfrastructureView(_infrastructureId) {Owner = AfMainWindow.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner };

            infrastructureView.ShowDialog();
        }

        #region Implementation of IDisposable

        /// <summary>
        /// Performs application-defined tasks associated with
        /// freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {

        }
        #endregion

        private void BtnUpload_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();

            dlg.DefaultExt = ".jpg";

            // Four filter groups: JPG images, text and CSV files, Word and Excel documents, and
            // ZIP or RAR archives.
            dlg.Filter =
                "Image Files (*.jpg)|*.JPG|Plain Text (*.txt *.csv)|*.TXT;*.CSV|Document (*.doc *.docx *.xls *.xlsx)|*.DOC;*.DOCX;*.xls;*.XLSX|Archive (*.zip *.rar)|*.ZIP;*.RAR";

            // ShowDialog returns a nullable bool, which is true only when a file was chosen.
            var result = dlg.ShowDialog(AfMainWindow.MainWindow);

            if (result == true)
            {
                string filename = dlg.FileName;

                var media = new Media();

                // The media type is worked out from the file name and passed to Upload.
                var mediaType = media.WhatIsMediaType(filename);


                // Uses the loaded asset's items, so an asset must be loaded for an upload.
                media.Upload(mediaType, filename, _assetData.AssetItems, _user);

                // When the store reports completion, PopulateMedia reloads the list.
                media.MediaStoreInteractionComplete += MediaMediaStoreInteractionComplete;
            }
        }

        private void MediaMediaStoreInteractionComplete()
        {
            PopulateMedia();
        }

        private void ListViewImages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only Label items, as built in PopulateMediaListen, are handled.
            if (ListViewMedia.SelectedValue is Label selectedItem)
            {
                var mediaLocation = selectedItem.Tag.ToString();

                // A fresh Media object, with the preview handler attached, for each selection.
                _assetMedia = new Media();

                _assetMedia.DownloadedTempAssetMedia += _assetMedia_DownloadedTempAssetMedia;

                // Only names that Media accepts as images are previewed. Other files show no
                // preview.
                if (!string.IsNullOrWhiteSpace(mediaLocation) && _assetMedia.IsMediaTypeValid(AssetProcessing.Media.MediaType.Image, mediaLocation))
                {
                    _assetMedia.PreviewImageInGui(mediaLocation);
                }
            }
        }

        private void _assetMedia_DownloadedTempAssetMedia(string fileLocation, EventArgs e)
        {
            var previewImage = new System.Windows.Media.Imaging.BitmapImage();

            previewImage.BeginInit();
            // OnLoad reads the whole file at EndInit, so the file is not held open.
            // IgnoreImageCache makes a reused path load again instead of showing an older cached
            // image.
            previewImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
            previewImage.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.IgnoreImageCache;

            previewImage.UriSource = new Uri(fileLocation);
            previewImage.EndInit();

            // The preview appears in the image view port.
            ImageViewPort.Source = previewImage;
        }

        private void BtnDownload_OnClick(object sender, RoutedEventArgs e)
        {
            // With no Label selected, nothing is downloaded.
            var item = ListViewMedia.SelectedValue as Label;

            _assetMedia = new Media();

            if (item != null)
            {
                _assetMedia.DownloadMediaLocally(item.Tag.ToString());
            }
        }

        private void BtnDeleteMediaItem_Click(object sender, RoutedEventArgs e)
        {
            var media = new Media();
            // Subscribed before the delete, so completion reloads the media list, and with it the
            // stored media id string.
            media.MediaStoreInteractionComplete += MediaMediaStoreInteractionComplete;

            // Nothing happens without a selected Label.
            if (ListViewMedia.SelectedItem is Label selectedItem)
            {
                media.DeleteMediaItem(_assetData.AssetItems, _user, selectedItem.Tag.ToString());
            }


        }

        private void RadGridRelationalAssetTable_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var parent = e.OriginalSource as FrameworkElement;

            if (parent != null)
            {
                // Only a double-click inside a grid row opens a form. Clicks on headers or empty
                // space find no row.
                var row = Telerik.Windows.Controls.ParentOfTypeExtensions.ParentOfType<Telerik.Windows.Controls.GridView.GridViewRow>(parent);
                if (row != null)
                {
                    // Opens the asset chosen through SelectedCellsChanged, with the same user and
                    // group. Building this form also repoints AssetForm at it.
                    var addEditForm = new AfAssetAddEditForm(_selectedRelationalAssetId, _user, _groupId);

                    addEditForm.Owner = this;
                    addEditForm.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                    // The linked asset's form opens as a modal dialog over this one. This form
                    // stays shown, since hiding it would end the listing's ShowDialog.
                    addEditForm.ShowDialog();
                }
            }
        }

        private void RadGridRelationalAssetTable_SelectedCellsChanged(object sender, Telerik.Windows.Controls.GridView.GridViewSelectedCellsChangedEventArgs e)

        {
            try
            {
                // Selections that are not AssetLinked leave the stored id unchanged.
                var selectedAsset = RadGridAssetTableRelational.SelectedItem as AssetLinked;

                if (selectedAsset != null) _selectedRelationalAssetId = selectedAsset.AssetItems.AssetId;
            }
            catch (Exception ex)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show(ex.Message);
            }
        }

        private void BtnAddRelationalAsset_Click_1(object sender, RoutedEventArgs e)
        {
            // Built from the current asset. Once the link changes, the event rebuilds the grid.
            var relational = new Relational(_assetData, _user);

            relational.LinkedassetUpdated += relational_linkedassetUpdated;

            relational.AddRelationalAsset();

            
        }

        private void relational_linkedassetUpdated()
        {
            // Rebuilding the grid also rewrites the stored link id string, which is saved with the
            // asset.
            PopulateRelationalAssetsGrid();

            // Clears the choice, so a removed or stale asset is not reused.
            _selectedRelationalAssetId = -1;
        }

        private void BtnRemoveRelationalAsset_Click(object sender, RoutedEventArgs e)
        {
            var relational = new Relational(_assetData, _user);

            relational.LinkedassetUpdated += relational_linkedassetUpdated;

            // Uses the id from the last grid selection, which is -1 after any change to the links.
            relational.DeleteRelationalAsset(_selectedRelationalAssetId);          
        }

        private void BtnCopyData_Click(object sender, RoutedEventArgs e)
        {
            // The custom field names are read from a dictionary by key. A key that is not present
            // makes the indexer throw.
            var customFieldNames = Globals.AFWideSettings.ReturnCustomFields();

            var clipboard = new StringBuilder();

            var assetItem = _assetData.AssetItems;
            // The infrastructure record is fetched fresh by the saved gateway id, not the one
            // currently selected.
            var infrastructureItem = new Data().CollectOneInfrastucture(_assetData.AssetItems.AssetInfrastructureId);
            var assetTypeItem = _assetData.AssetTypes;
            var locationItem = _assetData.LocationItems;

            // Three sections, asset, infrastructure and location, separated by blank lines.
            clipboard.AppendLine("Asset Name: " + assetItem.AssetCommonName);
            clipboard.AppendLine("Hostname: " + assetItem.AssetCode);
            clipboard.AppendLine("Make: " + assetItem.AssetMake);
            clipboard.AppendLine("Model: " + assetItem.AssetModel);
            clipboard.AppendLine("Serial: " + assetItem.AssetSerial);
            clipboard.AppendLine("Type: " + assetTypeItem.TypeName);
            clipboard.AppendLine("Internal Location: " + assetItem.AssetInternalLocation);
            clipboard.AppendLine();

            clipboard.AppendLine("Connection: " + infrastructureItem.ConnectionTypeName);
            clipboard.AppendLine("Gateway: " + infrastructureItem.Gateway);
            clipboard.AppendLine("Router Hostname: " + infrastructureItem.RouterHostName);
            clipboard.AppendLine("Router Username: " + infrastructureItem.Hostname);
            clipboard.AppendLine("Router Password: " + infrastructureItem.Password);
            clipboard.AppendLine("WAN Address: " + infrastructureItem.WanAddress);
            clipboard.AppendLine("Subnet: " + infrastructureItem.Subnet);
            clipboard.AppendLine("Tel Number: " + infrastructureItem.DailerNumber);
            // These labels use the configured custom field names. Each one is paired with its
            // matching infrastructure value.
            clipboard.AppendLine(customFieldNames["infracustomfield4"] + ": " + infrastructureItem.AccountNumberTelco);
            clipboard.AppendLine(customFieldNames["infracustomfield3"] + ": " + infrastructureItem.AccountNumberLocal);
            clipboard.AppendLine(customFieldNames["infracustomfield1"] + ": " + infrastructureItem.Custmfield1);
            clipboard.AppendLine(customFieldNames["infracustomfield2"] + ": " + infrastructureItem.Custmfield2);
            clipboard.AppendLine(customFieldNames["infracustomfield5"] + ": " + infrastructureItem.Custmfield3);
            clipboard.AppendLine();

            clipboard.AppendLine("Location: " + locationItem.LocationName);
            clipboard.AppendLine("Address: " + locationItem.LocationAddress);
            clipboard.AppendLine("Postcode: " + locationItem.LocationPostCode);
            clipboard.AppendLine("Contact Name: " + locationItem.LocationContactName);
            clipboard.AppendLine("Telephone: " + locationItem.LocationTel);
            clipboard.AppendLine("Category: " + locationItem.LocationCategory);

            // Puts the text on the system clipboard, replacing its current text.
            Clipboard.SetText(clipboard.ToString());

        }
    }
}
