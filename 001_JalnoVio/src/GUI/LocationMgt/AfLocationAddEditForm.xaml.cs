/*
 * Shows a window that creates or edits one location and up to four infrastructure connections,
 * each on its own tab with the same set of fields. The constructor loads the configured custom
 * field names, applies the permission check and sets default combo selections. When an existing id
 * is given, it subscribes to LocationData's notification and requests that record; the handler
 * fills every control, then checks the database lock, which can disable saving. Save validates
 * three location fields, rebuilds a LocationLinked with four infrastructure items from the
 * controls and hands it to LocationData. Unloading the window releases the lock on the record.
 */
using System;
using System.Collections.Generic;
using Telerik.Windows.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using JalnoVio.Authentication;
using JalnoVio.Globals;
using JalnoVio.LocationProcessing;
using JalnoVio.RecordKeeping;
using Xceed.Wpf.Toolkit;

namespace JalnoVio.GUI.LocationMgt
{
    /// <summary>
    /// Interaction logic for AfLocationAddEditForm.xaml
    /// </summary>
    public partial class AfLocationAddEditForm : IDisposable
    {
        /// <summary>
        /// Assigned in the constructor, so it refers to the most recently constructed form.
        /// </summary>
        internal static AfLocationAddEditForm LocationForm = null;

        private readonly User _user;
        /// <summary>
        /// Holds -1 for a new location, otherwise the record id. It is used to load the record, to
        /// test and release its lock, and as LocationId on save.
        /// </summary>
        private readonly int _selectedId;
        /// <summary>
        /// Connection ids of the loaded infrastructure items, one per tab, filled by the load
        /// handler. A slot stays 0 for a new location or when the loaded list is shorter than that
        /// tab. Each one is sent back twice on save: as InfrastructureId1–4 on the LocationItem and
        /// as ConnectionId on the matching InfrastructureItem.
        /// </summary>
        private int _connectionId;
        private int _connectionId2;
        private int _connectionId3;
        private int _connectionId4;
        /// <summary>
        /// Becomes true only after validation passes and SaveLocationData returns, just before the
        /// window closes. A caller reading it after the window closes can tell whether a save took
        /// place.
        /// </summary>
        public bool LocationItemChanged;
        /// <summary>
        /// Read through the indexer with the keys "subgroupname" and "infracustomfield1" to
        /// "infracustomfield5". If the dictionary lacks one of these keys, the lookup throws
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<string, string> _customFields;

        /// <summary>
        /// Stays false until the end of the constructor, so TxtNumInfrastructures_ValueChanged
        /// ignores any value change raised before then. Such a change can come from the load
        /// handler setting TxtNumInfrastructures.Value when it runs during construction.
        /// </summary>
        private bool _formLoaded = false;
        /// <summary>
        /// Only stored here and written as GroupId on the saved LocationItem.
        /// </summary>
        private readonly int _groupId;

        /// <summary>
        /// The order of steps matters. _customFields must be filled before
        /// DefineCustomReferenceFields and ValidateFormEntry read it. Permissions are applied
        /// before loading, and the load handler can disable the same controls again through
        /// TestForLocks.
        /// </summary>
        public AfLocationAddEditForm(int selectedId, User user, int groupId)
        {
            // Creates every named control used below, so it has to run before any of them is
            // touched.
            InitializeComponent();
            LocationForm = this;
            _user = user;
            _selectedId = selectedId;
            _groupId = groupId;

            _customFields = Globals.AFWideSettings.ReturnCustomFields();

            DefinePermissionOverForm();

            // SaveLocationData unboxes all four connection-type SelectedValues to int, even for
            // tabs the user never opened. Index 0 gives each combo a selection so those values
            // exist.
            ComboRoute.SelectedIndex = 0;
            ComboConnectionType1.SelectedIndex = 0;
            ComboConnectionType2.SelectedIndex = 0;
            ComboConnectionType3.SelectedIndex = 0;
            ComboConnectionType4.SelectedIndex = 0;

            DefineCustomReferenceFields();

            // -1 marks a new location. Any other value is treated as an existing record to load.
            if(_selectedId != -1)
            {
                LocationData collectData = new LocationData();
                // The handler is attached before CollectOneLocation is called, so the notification
                // that carries the record reaches the form.
                collectData.CollectOneLocationNotifyForm += collectData_collectOneLocationNotifyForm;
                collectData.CollectOneLocation(selectedId, user);
            }
            else
            {
                Title = "New Location";
                LblHeader.Content = "Creating New Location";
            }

            _formLoaded = true;
        }

        /// <summary>
        /// Looks for an entry with PermissionId 9 in the user's PermissionTable; Find returns null
        /// when none matches. Without it, the Save button and the five combos are disabled. Text
        /// boxes stay editable, but nothing can be saved.
        /// </summary>
        private void DefinePermissionOverForm()
        {
            if(_user.PermissionTable.Find(x => x.PermissionId.Equals(9))==null)
            {
                BtnSave.IsEnabled = false;
                ComboRoute.IsEnabled = false;
                ComboConnectionType1.IsEnabled = false;
                ComboConnectionType2.IsEnabled = false;
                ComboConnectionType3.IsEnabled = false;
                ComboConnectionType4.IsEnabled = false;
            }
        }

        /// <summary>
        /// Each custom field has four copies of its label and text box, one per infrastructure tab.
        /// A configured name that is non-blank becomes the text of all four labels. A blank or
        /// whitespace-only name hides the four labels and the four text boxes. Hidden controls keep
        /// their layout space and their Text, and SaveLocationData still reads them.
        /// </summary>
        private void DefineCustomReferenceFields()
        {
            // The same subgroupname value is used in ValidateFormEntry's message when no route is
            // selected, so the message matches this label.
            Customsubgroupname.Content = _customFields["subgroupname"];

            #region Custom Field 1
            if (!String.IsNullOrWhiteSpace(_customFields["infracustomfield1"]))
            {
                LblCstmRef1_1.Content = _customFields["infracustomfield1"];
                LblCstmRef1_2.Content = _customFields["infracustomfield1"];
                LblCstmRef1_3.Content = _customFields["infracustomfield1"];
                LblCstmRef1_4.Content = _customFields["infracustomfield1"];
            }
            else
            {
                TxtCustmRef1_1.Visibility = Visibility.Hidden;
                TxtCustmRef1_2.Visibility = Visibility.Hidden;
                TxtCustmRef1_3.Visibility = Visibility.Hidden;
                TxtCustmRef1_4.Visibility = Visibility.Hidden;

                LblCstmRef1_1.Visibility = Visibility.Hidden;
                LblCstmRef1_2.Visibility = Visibility.Hidden;
                LblCstmRef1_3.Visibility = Visibility.Hidden;
                LblCstmRef1_4.Visibility = Visibility.Hidden;
            }
            #endregion

            #region Custom Field 2
            if (!String.IsNullOrWhiteSpace(_customFields["infracustomfield2"]))
            {
                LblCustmRef2_1.Content = _customFields["infracustomfield2"];
                LblCustmRef2_2.Content = _customFields["infracustomfield2"];
                LblCustmRef2_3.Content = _customFields["infracustomfield2"];
                LblCustmRef2_4.Content = _customFields["infracustomfield2"];
            }
            else
            {
                TxtCustmRef2_1.Visibility = Visibility.Hidden;
                TxtCustmRef2_2.Visibility = Visibility.Hidden;
                TxtCustmRef2_3.Visibility = Visibility.Hidden;
                TxtCustmRef2_4.Visibility = Visibility.Hidden;

                LblCustmRef2_1.Visibility = Visibility.Hidden;
                LblCustmRef2_2.Visibility = Visibility.Hidden;
                LblCustmRef2_3.Visibility = Visibility.Hidden;
                LblCustmRef2_4.Visibility = Visibility.Hidden;
            }
            #endregion

            #region Account Number Local
            // infracustomfield3 controls the local account number fields, not a custom reference
            // field.
            if (!String.IsNullOrWhiteSpace(_customFields["infracustomfield3"]))
            {
                Lbl_LocalAccountNo_1.Content = _customFields["infracustomfield3"];
                Lbl_LocalAccountNo_2.Content = _customFields["infracustomfield3"];
                Lbl_LocalAccountNo_3.Content = _customFields["infracustomfield3"];
                Lbl_LocalAccountNo_4.Content = _customFields["infracustomfield3"];
            }
            else
            {
                TxtLocalAccNumber1.Visibility = Visibility.Hidden;
                TxtLocalAccNumber2.Visibility = Visibility.Hidden;
                TxtLocalAccNumber3.Visibility = Visibility.Hidden;
                TxtLocalAccNumber4.Visibility = Visibility.Hidden;

                Lbl_LocalAccountNo_1.Visibility = Visibility.Hidden;
                Lbl_LocalAccountNo_2.Visibility = Visibility.Hidden;
                Lbl_LocalAccountNo_3.Visibility = Visibility.Hidden;
                Lbl_LocalAccountNo_4.Visibility = Visibility.Hidden;
            }
            #endregion

            #region Account Number Main
            // infracustomfield4 controls the main account number fields, which are saved as
            // AccountNumberTelco.
            if (!String.IsNullOrWhiteSpace(_customFields["infracustomfield4"]))
            {
                Lbl_MainAccountNo_1.Content = _customFields["infracustomfield4"];
                Lbl_MainAccountNo_2.Content = _customFields["infracustomfield4"];
                Lbl_MainAccountNo_3.Content = _customFields["infracustomfield4"];
                Lbl_MainAccountNo_4.Content = _customFields["infracustomfield4"];
            }
            else
            {
                TxtMainAccNumber1.Visibility = Visibility.Hidden;
                TxtMainAccNumber2.Visibility = Visibility.Hidden;
                TxtMainAccNumber3.Visibility = Visibility.Hidden;
                TxtMainAccNumber4.Visibility = Visibility.Hidden;

                Lbl_MainAccountNo_1.Visibility = Visibility.Hidden;
                Lbl_MainAccountNo_2.Visibility = Visibility.Hidden;
                Lbl_MainAccountNo_3.Visibility = Visibility.Hidden;
                Lbl_MainAccountNo_4.Visibility = Visibility.Hidden;
            }
            #endregion

            #region Custom Field 3
            // infracustomfield5 controls the third custom reference boxes, which are saved as
            // Custmfield3.
            if (!String.IsNullOrWhiteSpace(_customFields["infracustomfield5"]))
            {
                LblCustmRef3_1.Content = _customFields["infracustomfield5"];
                LblCustmRef3_2.Content = _customFields["infracustomfield5"];
                LblCustmRef3_3.Content = _customFields["infracustomfield5"];
                LblCustmRef3_4.Content = _customFields["infracustomfield5"];
            }
            else
            {
                TxtCustmRef3_1.Visibility = Visibility.Hidden;
                TxtCustmRef3_2.Visibility = Visibility.Hidden;
                TxtCustmRef3_3.Visibility = Visibility.Hidden;
                TxtCustmRef3_4.Visibility = Visibility.Hidden;

                LblCustmRef3_1.Visibility = Visibility.Hidden;
                LblCustmRef3_2.Visibility = Visibility.Hidden;
                LblCustmRef3_3.Visibility = Visibility.Hidden;
                LblCustmRef3_4.Visibility = Visibility.Hidden;
            }
            #endregion
        }

        /// <summary>
        /// Runs when LocationData delivers the requested record and copies it into the form. The
        /// switch only enables tabs and never disables them. For example, NumberOfInfrastructures 2
        /// enables tabs 1 and 2 and leaves tabs 3 and 4 as they were; a count outside 1 to 4
        /// changes no tab.
        /// </summary>
        private void collectData_collectOneLocationNotifyForm(LocationLinked locationLinked)
        {
            switch (locationLinked.LocationItem.NumberOfInfrastructures)
            {
                case 1:
                    RadTabInfrastructure.IsEnabled = true;
                    break;
                case 2:
                    RadTabInfrastructure.IsEnabled = true;
                    RadTabInfrastructure2.IsEnabled = true;
                    break;
                case 3:
                    RadTabInfrastructure.IsEnabled = true;
                    RadTabInfrastructure2.IsEnabled = true;
                    RadTabInfrastructure3.IsEnabled = true;
                    break;
                case 4:
                    RadTabInfrastructure.IsEnabled = true;
                    RadTabInfrastructure2.IsEnabled = true;
                    RadTabInfrastructure3.IsEnabled = true;
                    RadTabInfrastructure4.IsEnabled = true;
                    break;
            }

            TxtLocationCommonName.Text = locationLinked.LocationItem.LocationName;

            TxtLocationAddress.Text = locationLinked.LocationItem.LocationAddress;
            TxtLocationPostcode.Text = locationLinked.LocationItem.LocationPostCode;
            TxtLocationContactName.Text = locationLinked.LocationItem.LocationContactName;
            TxtLocationContactNumber.Text = locationLinked.LocationItem.LocationTel;
            TxtLocationCategory.Text = locationLinked.LocationItem.LocationCategory;
            // Selects the route by its stored value, which SaveLocationData later reads back as an
            // int.
            ComboRoute.SelectedValue = locationLinked.LocationItem.LocationRoute;
            TxtNumInfrastructures.Value = locationLinked.LocationItem.NumberOfInfrastructures;

            // Each slot i is filled only when the list holds more than i items, whatever
            // NumberOfInfrastructures says. With a stored count of 3 but two items, tabs 1 and 2
            // are filled, tab 3 keeps its defaults and _connectionId3 stays 0.
            if (locationLinked.InfrastructureItem.Count != 0 || locationLinked.LocationItem.NumberOfInfrastructures != 0)
            {
                if (locationLinked.InfrastructureItem != null && locationLinked.InfrastructureItem.Count >= 1)
                {
                    ComboConnectionType1.SelectedValue = locationLinked.InfrastructureItem[0].ConnectionType;
                    TxtHostname1.Text = locationLinked.InfrastructureItem[0].Hostname;
                    TxtPassword1.Text = locationLinked.InfrastructureItem[0].Password;
                    Txtsubnet1.Text = locationLinked.InfrastructureItem[0].Subnet;
                    TxtRouterHostname1.Text = locationLinked.InfrastructureItem[0].RouterHostName;
                    TxtGateway1.Text = locationLinked.InfrastructureItem[0].Gateway;
                    TxtWanAddress1.Text = locationLinked.InfrastructureItem[0].WanAddress;
                    TxtDialerNumber1.Text = locationLinked.InfrastructureItem[0].DailerNumber;
                    TxtLocalAccNumber1.Text = locationLinked.InfrastructureItem[0].AccountNumberLocal;
                    TxtMainAccNumber1.Text = locationLinked.InfrastructureItem[0].AccountNumberTelco;

                    // The id is kept so SaveLocationData can send it back both on the LocationItem
                    // and on the first InfrastructureItem.
                    _connectionId = locationLinked.InfrastructureItem[0].ConnectionId;

                    TxtCustmRef1_1.Text = locationLinked.InfrastructureItem[0].Custmfield1;
                    TxtCustmRef2_1.Text = locationLinked.InfrastructureItem[0].Custmfield2;
                    TxtCustmRef3_1.Text = locationLinked.InfrastructureItem[0].Custmfield3;
                }

                if (locationLinked.InfrastructureItem != null && locationLinked.InfrastructureItem.Count >= 2)
                {
                    ComboConnectionType2.SelectedValue = locationLinked.InfrastructureItem[1].ConnectionType;
                    TxtHostname2.Text = locationLinked.InfrastructureItem[1].Hostname;
                    TxtPassword2.Text = locationLinked.InfrastructureItem[1].Password;
                    Txtsubnet2.Text = locationLinked.InfrastructureItem[1].Subnet;
                    TxtRouterHostname2.Text = locationLinked.InfrastructureItem[1].RouterHostName;
                    TxtGateway2.Text = locationLinked.InfrastructureItem[1].Gateway;
                    TxtWanAddress2.Text = locationLinked.InfrastructureItem[1].WanAddress;
                    TxtDialerNumber2.Text = locationLinked.InfrastructureItem[1].DailerNumber;
                    TxtLocalAccNumber2.Text = locationLinked.InfrastructureItem[1].AccountNumberLocal;
                    TxtMainAccNumber2.Text = locationLinked.InfrastructureItem[1].AccountNumberTelco;

                    _connectionId2 = locationLinked.InfrastructureItem[1].ConnectionId;

                    TxtCustmRef1_2.Text = locationLinked.InfrastructureItem[1].Custmfield1;
                    TxtCustmRef2_2.Text = locationLinked.InfrastructureItem[1].Custmfield2;
                    TxtCustmRef3_2.Text = locationLinked.InfrastructureItem[1].Custmfield3;
                }

                if (locationLinked.InfrastructureItem != null && locationLinked.InfrastructureItem.Count >= 3)
                {
                    ComboConnectionType3.SelectedValue = locationLinked.InfrastructureItem[2].ConnectionType;
                    TxtHostname3.Text = locationLinked.InfrastructureItem[2].Hostname;
                    TxtPassword3.Text = locationLinked.InfrastructureItem[2].Password;
                    Txtsubnet3.Text = locationLinked.InfrastructureItem[2].Subnet;
                    TxtRouterHostname3.Text = locationLinked.InfrastructureItem[2].RouterHostName;
                    TxtGateway3.Text = locationLinked.InfrastructureItem[2].Gateway;
                    TxtWanAddress3.Text = locationLinked.InfrastructureItem[2].WanAddress;
                    TxtDialerNumber3.Text = locationLinked.InfrastructureItem[2].DailerNumber;
                    TxtLocalAccNumber3.Text = locationLinked.InfrastructureItem[2].AccountNumberLocal;
                    TxtMainAccNumber3.Text = locationLinked.InfrastructureItem[2].AccountNumberTelco;

                    _connectionId3 = locationLinked.InfrastructureItem[2].ConnectionId;

                    TxtCustmRef1_3.Text = locationLinked.InfrastructureItem[2].Custmfield1;
                    TxtCustmRef2_3.Text = locationLinked.InfrastructureItem[2].Custmfield2;
                    TxtCustmRef3_3.Text = locationLinked.InfrastructureItem[2].Custmfield3;
                }

                if (locationLinked.InfrastructureItem != null && locationLinked.InfrastructureItem.Count >= 4)
                {
                    ComboConnectionType4.SelectedValue = locationLinked.InfrastructureItem[3].ConnectionType;
                    TxtHostname4.Text = locationLinked.InfrastructureItem[3].Hostname;
                    TxtPassword4.Text = locationLinked.InfrastructureItem[3].Password;
                    Txtsubnet4.Text = locationLinked.InfrastructureItem[3].Subnet;
                    TxtRouterHostname4.Text = locationLinked.InfrastructureItem[3].RouterHostName;
                    TxtGateway4.Text = locationLinked.InfrastructureItem[3].Gateway;
                    TxtWanAddress4.Text = locationLinked.InfrastructureItem[3].WanAddress;
                    TxtDialerNumber4.Text = locationLinked.InfrastructureItem[3].DailerNumber;
                    TxtLocalAccNumber4.Text = locationLinked.InfrastructureItem[3].AccountNumberLocal;
                    TxtMainAccNumber4.Text = locationLinked.InfrastructureItem[3].AccountNumberTelco;

                    _connectionId4 = locationLinked.InfrastructureItem[3].ConnectionId;

                    TxtCustmRef1_4.Text = locationLinked.InfrastructureItem[3].Custmfield1;
                    TxtCustmRef2_4.Text = locationLinked.InfrastructureItem[3].Custmfield2;
                    TxtCustmRef3_4.Text = locationLinked.InfrastructureItem[3].Custmfield3;
                }
            }

            // Runs only on the edit path, after all fields are filled, so a held lock disables
            // saving even though the data is shown.
            TestForLocks();
            // The title and header switch to editing text only here, once the record has arrived.
            // New locations get their text in the constructor instead.
            Title = "Editing Location " + locationLinked.LocationItem.LocationName;
            LblHeader.Content = "Editing " + locationLinked.LocationItem.LocationName;
        }

        /// <summary>
        /// Builds a DatabaseLocks key from this record id, the current user and the Locations
        /// table, then passes it to TestForLock with both flags true. When that returns true, it
        /// disables the same Save button and five combos as a missing permission does.
        /// </summary>
        private void TestForLocks()
        {
            if (DatabaseLocks.TestForLock(new DatabaseLocks
            {
                Record = _selectedId,
                User = _user.Id,
                Table = DatabaseLocks.AfTables.Locations
            }, true, true))
            {
                BtnSave.IsEnabled = false;
                ComboRoute.IsEnabled = false;
                ComboConnectionType1.IsEnabled = false;
                ComboConnectionType2.IsEnabled = false;
                ComboConnectionType3.IsEnabled = false;
                ComboConnectionType4.IsEnabled = false;
            }
        }

        /// <summary>
        /// Builds the full LocationLinked from the current control values and passes it with the
        /// user to LocationData.SaveOneLocation. Four InfrastructureItems are built every time,
        /// including from disabled or hidden tabs. The entered NumberOfInfrastructures is sent
        /// alongside them. ComboRoute.SelectedValue, the four connection-type values and
        /// TxtNumInfrastructures.Value are all cast to int, so each must hold a value.
        /// </summary>
        private void SaveLocationData()
        {
            // Capacity 4 matches the four items always added below.
            List<InfrastructureItem> infraItems = new List<InfrastructureItem>(4);

            // LocationId carries -1 for a new location. InfrastructureId to InfrastructureId4
            // carry the ids remembered by the load handler, or 0 where none was loaded.
            LocationLinked items = new LocationLinked
                                      {
                                          LocationItem = new LocationItem
                                                             {
                                                                 LocationName = TxtLocationCommonName.Text,
                                                                 LocationAddress = TxtLocationAddress.Text,
                                                                 LocationPostCode = TxtLocationPostcode.Text,
                                                                 LocationContactName = TxtLocationContactName.Text,
                                                                 LocationTel = TxtLocationContactNumber.Text,
                                                                 LocationCategory = TxtLocationCategory.Text,
                                                                 LocationRoute = (int)ComboRoute.SelectedValue,
                                                                 LocationId = _selectedId,
                                                                 GroupId = _groupId,
                                                                 NumberOfInfrastructures = (int)TxtNumInfrastructures.Value,
                                                                 InfrastructureId = _connectionId,
                                                                 InfrastructureId2 = _connectionId2,
                                                                 InfrastructureId3 = _connectionId3,
                                                                 InfrastructureId4 = _connectionId4
                                                }
                                      };
            
            // Items are added in tab order, so list index 0 to 3 matches tabs 1 to 4 and the same
            // indexes the load handler reads from.
            infraItems.Add(new InfrastructureItem
                             {
                                 ConnectionType = (int)ComboConnectionType1.SelectedValue,
                                 Hostname = TxtHostname1.Text,
                                 Password = TxtPassword1.Text,
                                 Subnet = Txtsubnet1.Text,
                                 RouterHostName = TxtRouterHostname1.Text,
                                 Gateway = TxtGateway1.Text,
                                 WanAddress = TxtWanAddress1.Text,
                                 DailerNumber = TxtDialerNumber1.Text,
                                 AccountNumberLocal = TxtLocalAccNumber1.Text,
                                 AccountNumberTelco = TxtMainAccNumber1.Text,
                                 ConnectionId = _connectionId,
                                 Custmfield1 = TxtCustmRef1_1.Text,
                                 Custmfield2 = TxtCustmRef2_1.Text,
                                 Custmfield3 = TxtCustmRef3_1.Text
                             });

            infraItems.Add(new InfrastructureItem
            {
                ConnectionType = (int)ComboConnectionType2.SelectedValue,
                Hostname = TxtHostname2.Text,
                Password = TxtPassword2.Text,
                Subnet = Txtsubnet2.Text,
                RouterHostName = TxtRouterHostname2.Text,
                Gateway = TxtGateway2.Text,
                WanAddress = TxtWanAddress2.Text,
                DailerNumber = TxtDialerNumber2.Text,
                AccountNumberLocal = TxtLocalAccNumber2.Text,
                AccountNumberTelco = TxtMainAccNumber2.Text,
                ConnectionId = _connectionId2,
                Custmfield1 = TxtCustmRef1_2.Text,
                Custmfield2 = TxtCustmRef2_2.Text,
                Custmfield3 = TxtCustmRef3_2.Text
            });

            infraItems.Add(new InfrastructureItem
            {
                ConnectionType = (int)ComboConnectionType3.SelectedValue,
                Hostname = TxtHostname3.Text,
                Password = TxtPassword3.Text,
                Subnet = Txtsubnet3.Text,
                RouterHostName = TxtRouterHostname3.Text,
                Gateway = TxtGateway3.Text,
                WanAddress = TxtWanAddress3.Text,
                DailerNumber = TxtDialerNumber3.Text,
                AccountNumberLocal = TxtLocalAccNumber3.Text,
                AccountNumberTelco = TxtMainAccNumber3.Text,
                ConnectionId = _connectionId3,
                Custmfield1 = TxtCustmRef1_3.Text,
                Custmfield2 = TxtCustmRef2_3.Text,
                Custmfield3 = TxtCustmRef3_3.Text
            });

            infraItems.Add(new InfrastructureItem
            {
                ConnectionType = (int)ComboConnectionType4.SelectedValue,
                Hostname = TxtHostname4.Text,
                Password = TxtPassword4.Text,
                Subnet = Txtsubnet4.Text,
                RouterHostName = TxtRouterHostname4.Text,
                Gateway = TxtGateway4.Text,
                WanAddress = TxtWanAddress4.Text,
                DailerNumber = TxtDialerNumber4.Text,
                AccountNumberLocal = TxtLocalAccNumber4.Text,
                AccountNumberTelco = TxtMainAccNumber4.Text,
                ConnectionId = _connectionId4,
                Custmfield1 = TxtCustmRef1_4.Text,
                Custmfield2 = TxtCustmRef2_4.Text,
                Custmfield3 = TxtCustmRef3_4.Text
            });

            // The list is attached after all four items are built, so the saved object always
            // carries exactly four entries.
            items.InfrastructureItem = infraItems;

            LocationData save = new LocationData();
            save.SaveOneLocation(items, _user);
        }

        /// <summary>
        /// Checks, in order, a non-blank location name, a non-blank category and a selected route.
        /// It stops at the first failure and shows one message for it. For example, with both name
        /// and category blank, only "Location Name" is reported. Infrastructure fields are not
        /// checked.
        /// </summary>
        private bool ValidateFormEntry()
        {
            if (String.IsNullOrWhiteSpace(TxtLocationCommonName.Text))
            {
                NotifyInvalidorMissingEntry("Location Name");
                return false;
            }

            if (String.IsNullOrWhiteSpace(TxtLocationCategory.Text))
            {
                NotifyInvalidorMissingEntry("Location Category");
                return false;
            }

            if (ComboRoute.SelectedItem == null)
            {
                // Uses the configured subgroup name rather than a fixed word, so the message names
                // the field as it is labelled on screen.
                NotifyInvalidorMissingEntry(_customFields["subgroupname"]);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shows a modal OK box whose text starts with the field name, for example "Location
        /// Category is blank or has an incorrect value".
        /// </summary>
        private void NotifyInvalidorMissingEntry(string entry)
        {
            Xceed.Wpf.Toolkit.MessageBox.Show(entry + " is blank or has an incorrect value\n\nPlease check and try again",
                              "Location Validation", MessageBoxButton.OK, MessageBoxImage.Hand,
                              MessageBoxResult.OK);
        }

        /// <summary>
        /// Closes without saving, so LocationItemChanged keeps its current value.
        /// </summary>
        private void BtnClose_Click_1(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Validation comes first, so an invalid form stays open with its input kept. If
        /// SaveLocationData throws, the lines after it do not run: the flag stays false and the
        /// window stays open.
        /// </summary>
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidateFormEntry())
                return;

            SaveLocationData();
            LocationItemChanged = true;
            Close();
        }

        /// <summary>
        /// Runs whenever the window unloads, whether it was saved, closed or used to create a
        /// location. It passes _selectedId, which is -1 for a new location, with the same user and
        /// table used in TestForLocks.
        /// </summary>
        private void AfLocationAddEdit_Unloaded(object sender, RoutedEventArgs e)
        {
            DatabaseLocks.UnlockRecord(new DatabaseLocks
                                           {
                                               Record = _selectedId,
                                               User = _user.Id,
                                               Table = DatabaseLocks.AfTables.Locations
                                           });
        }

        /// <summary>
        /// Unlike the load handler, this both enables and disables tabs to match the new count.
        /// Lowering the count from 4 to 2 disables tabs 3 and 4, but their contents are still
        /// saved. A value outside 1 to 4, such as 0, leaves the tabs as they are. Changes raised
        /// before _formLoaded is true are ignored.
        /// </summary>
        private void TxtNumInfrastructures_ValueChanged(object sender, RadRangeBaseValueChangedEventArgs e)
        {
            if (!_formLoaded)
                return;

            switch ((int)e.NewValue)
            {
                case 1:
                    RadTabInfrastructure.IsEnabled = true;
                    RadTabInfrastructure2.IsEnabled = false;
                    RadTabInfrastructure3.IsEnabled = false;
                    RadTabInfrastructure4.IsEnabled = false;
                    break;
                case 2:
                    RadTabInfrastructure.IsEnabled = true;
                    RadTabInfrastructure2.IsEnabled = true;
                    RadTabInfrastructure3.IsEnabled = false;
                    RadTabInfrastructure4.IsEnabled = false;
                    break;
                case 3:
                    RadTabInfrastructure.IsEnabled = true;
                    RadTabInfrastructure2.IsEnabled = true;
                    RadTabInfrastructure3.IsEnabled = true;
                    RadTabInfrastructure4.IsEnabled = false;
                    break;
                case 4:
                    RadTabInfrastructure.IsEnabled = true;
                    RadTabInfrastructure2.IsEnabled = true;
                    RadTabInfrastructure3.IsEnabled = true;
                    RadTabInfrastructure4.IsEnabled = true;
                    break;
            }
        }

        /// <summary>
        /// The constructor has already set the flag at its end, so this only confirms it. Either
        /// way, later count changes reach TxtNumInfrastructures_ValueChanged.
        /// </summary>
        private void AfLocationAddEdit_Loaded(object sender, RoutedEventArgs e)
        {
            _formLoaded = true;
        }


        #region IDisposable Members

        /// <summary>
        /// Releases nothing; the record lock is released in AfLocationAddEdit_Unloaded instead.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
    }
}
