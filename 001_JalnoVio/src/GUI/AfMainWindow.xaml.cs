/*
 * Builds the main shell for a logged-in user and routes every navigation through it. The
 * constructor stores the user and then builds two menus: a top RadMenu whose items depend on
 * license state and on one permission, and a side set of buttons shown or hidden from the user's
 * menu access. Top-menu clicks are dispatched on the clicked item's Name, so each case string must
 * match a Name given in BuildTopMenu. Each side button writes a UserActions history record and
 * then navigates ApplicationFrame to a page built with the same User. Closing the window writes a
 * "Logged Out" record.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using JalnoVio.Authentication;
using Telerik.Windows;
using Telerik.Windows.Controls;
using System.Windows.Media.Imaging;
using Infragistics.Windows;
using Xceed.Wpf.Toolkit;

using JalnoVio.GUI.AssetMgt;
using JalnoVio.GUI.GroupMgt;
using JalnoVio.GUI.LocationMgt;
using JalnoVio.GUI.UserPermission;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;
using Menu = JalnoVio.Authentication.Menu;
using JalnoVio.RecordKeeping;
using JalnoVio.Licensing;

namespace JalnoVio.GUI
{
    /// <summary>
    /// Interaction logic for AfMainWindow.xaml
    /// </summary>
    public partial class AfMainWindow : Window
    {
        /// <summary>
        /// The user returned by login; every page and dialog opened from this window receives this
        /// same object.
        /// </summary>
        private readonly User _userDetails;

        /// <summary>
        /// Set in the constructor to the newest instance, so other code can reach the open window,
        /// for example to call UpdateStatusBar.
        /// </summary>
        internal static AfMainWindow MainWindow;



        #region IndividualEvents

        public AfMainWindow(User userDetails)
        {
            InitializeComponent();
            // Must be set before BuildOutlookMenu, which writes the title through MainWindow
            // rather than through this.
            MainWindow = this; // Creates Instance of application
            // Must be set before the two Build calls, which read the user's permissions and menu
            // access.
            _userDetails = userDetails; // Gets Instance of user options 
            BuildTopMenu();
            BuildOutlookMenu();
        }

        /// <summary>
        /// Replaces the status bar text outright; callers pass the full message.
        /// </summary>
        internal void UpdateStatusBar(string message)
        {
            StatusBar.Text = message;
        }

        private void BuildOutlookMenu()
        {
            var menuAccess = new Menu();
            // Asks Menu for the user's menu entries; each carries a visibility flag and the Name
            // of the button it controls.
            var menus = menuAccess.CalculateMenuAccessForUser(_userDetails);

            #region hide all controls
            // All five buttons start hidden, so a button only appears when an entry below turns it
            // on.
            var elements = new List<Button>() { BtnPreferences, BtnAssets, BtnUserManagement, BtnGroups, BtnLocations };
            foreach (Button b in elements)
            {
                b.Visibility = Visibility.Hidden;
            }
            #endregion

            #region Set Licensed Status
            LicenseHandler lh = new LicenseHandler();
            // With no license and no valid trial, the method returns here: every button stays
            // hidden and the images below are never set. A valid trial only changes the title and
            // carries on.
            if (!lh.IsLicensed())
            {
                MainWindow.Title = "JalnoVio - Unlicensed!";
                if (!lh.IsInValidDemo())
                {
                    MessageBox.Show("Application is not Licensed!", "License Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
            }
            #endregion

            #region Check that all visible are visible
            foreach (Menu menu in menus)
            {
                if (menu.Visable)
                {
                    // Entries are matched to buttons by control Name; an entry naming no button in
                    // this list is skipped by the null check.
                    Button menuButton = elements.Find(delegate(Button btn)
                                                   {
                                                       return btn.Name == menu.MenuItemName;
                                                   });

                    if (menuButton != null)
                    {
                        menuButton.Visibility = Visibility.Visible;
                    }
                }
            }
            #endregion
            
            #region SetImages

            // Images load from a res folder beside the running executable, built from the main
            // module's path rather than the working directory.
            var currentlocation = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
            BtnUserImg.Source = new BitmapImage(new Uri(currentlocation + "\\res\\spanner.png"));
            BtnAssetImage.Source = new BitmapImage(new Uri(currentlocation + "\\res\\24find.png"));
            BtnLocationImg.Source = new BitmapImage(new Uri(currentlocation + "\\res\\24find.png"));
            BtnGroupsImg.Source = new BitmapImage(new Uri(currentlocation + "\\res\\24find.png"));
            // Set after the access loop, so Preferences stays hidden even when the user's menu
            // access shows it.
            BtnPreferences.Visibility = Visibility.Hidden;
            #endregion
        }

        /// <summary>
        /// File holds Options and Close; Help holds License and About. The Name of each item is the
        /// key OnRadMenuItemClick switches on.
        /// </summary>
        private void BuildTopMenu()
        {
            
            //Set up main menu items
            var fileitem = new RadMenuItem
            {
                Name = "file",
                Header = "File"
            };

            // Item under file header
            var opitem = new RadMenuItem
            {
                Header = "Options",
                Name = "ApplicationOptions",
                IsEnabled = false
            };

            fileitem.Items.Add(opitem);
            // Item 2 under file header
            var closeapp = new RadMenuItem
            {
                Header = "Close",
                Name = "CloseApplication",
                IsEnabled = false
            };

            fileitem.Items.Add(closeapp);
            
            //Add to menu header for help
            var helpitem = new RadMenuItem
            {
                Name = "help",
                Header = "Help"
            };
            // Sub object for licensing
            var licenseSnb = new RadMenuItem
                                  {
                                      Header = "License JalnoVio",
                                      Name = "License",
                                      IsEnabled = true
                                  };
            var licsne = new LicenseHandler();
            // The License item exists only while IsLicensed is false; once licensed, a new window
            // has no way to open LicenseWindow from this menu.
            if(!licsne.IsLicensed())
                helpitem.Items.Add(licenseSnb);

            // Sub object for about
            var aboutItem = new RadMenuItem
                                 {
                                     Header = "About",
                                     Name = "About",
                                     IsEnabled = true
                                 };
            helpitem.Items.Add(aboutItem);

            //Add items to radMenu
            radMenu.Items.Add(fileitem);
            radMenu.Items.Add(helpitem);

            // A width of zero removes the icon column, since none of these items has an icon.
            radMenu.IconColumnWidth = 0;

            // Close is built disabled and switched on here, so it is always enabled once the menu
            // is built.
            closeapp.IsEnabled = true;

            // Options is enabled only when the user's permission table holds an entry whose
            // PermissionId is 4; otherwise it stays disabled.
            if (_userDetails.PermissionTable.Find(x => x.PermissionId.Equals(4)) != null)
            {
                opitem.IsEnabled = true;
            }
        }

        #endregion

 
        #region Event Handlers

        private void OnRadMenuItemClick(object sender, RadRoutedEventArgs e)
        {
            // The Click is handled once for the whole menu, so OriginalSource identifies the item
            // actually clicked; a source that is not a RadMenuItem is ignored.
            var radMenuItem = e.OriginalSource as RadMenuItem;
            if (radMenuItem != null)
            {              
                // Touched event handler switch case.
                switch (radMenuItem.Name)
                {
                    case "CloseApplication":
                        // No is the default result, so dismissing the prompt any way other than
                        // choosing Yes keeps the window open.
                        var dlg = MessageBox.Show("Are you sure you want to close JalnoVio?", "Close Application",
                                                  MessageBoxButton.YesNo, MessageBoxImage.Question,
                                                  MessageBoxResult.No);
                        if (dlg != MessageBoxResult.Yes)
                        {
                            return;
                        }
                        Close();
                        break;

                    case "ApplicationOptions":
                        // Each dialog is owned by this window and opened modally, so the main
                        // window waits until the dialog closes.
                        var applicationOptions = new AfApplicationOptions(_userDetails)
                                     {
                                         Owner = this,
                                         WindowStartupLocation = WindowStartupLocation.CenterOwner
                                     };
                        applicationOptions.ShowDialog();
                        break;
                        
                    case "About":
                        var about = new AfAbout()
                                    {
                                        Owner = this,
                                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                                    };
                        about.ShowDialog();
                        break;

                    case "License":
                        var lissw = new LicenseWindow
                                    {
                                        Owner = this,
                                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                                    };
                        lissw.ShowDialog();
                        break;
                }
            }
        }

        #region Button Clicks

        private void BtnAssets_Click(object sender, RoutedEventArgs e)
        {
            // The history record is written before the page is built, so it is logged even if
            // building or navigating fails.
            UserActions.RecordUserHistoryAction(new UserActions
                                                    {
                                                        AfUser = _userDetails.Id,
                                                        RecordedAction = "Opened AfAssetListing"
                                                    });
            var afAssets = new AfAssetListing(_userDetails);
            // Each click builds a new page object; the frame does not reuse an earlier instance.
            ApplicationFrame.Navigate(afAssets);
        }

        private void BtnUserManagement_Click_1(object sender, RoutedEventArgs e)
        {
            UserActions.RecordUserHistoryAction(new UserActions
                                                    {
                                                        AfUser = _userDetails.Id,
                                                        RecordedAction = "Opened AfUserPanel"
                                                    });
            var userPanel = new AfUserPanel(_userDetails);
            ApplicationFrame.Navigate(userPanel);
        }

        /// <summary>
        /// Raised by any close of the window, whether from the Close menu item or another way, so
        /// every close records "Logged Out" for this user.
        /// </summary>
        private void Window_Closed_1(object sender, EventArgs e)
        {
            UserActions.RecordUserHistoryAction(new UserActions
                                                    {
                                                        AfUser = _userDetails.Id,
                                                        RecordedAction = "Logged Out"
                                                    });
        }

        private void BtnPreferences_Click(object sender, RoutedEventArgs e)
        {
            UserActions.RecordUserHistoryAction(new UserActions
                                                    {
                                                        AfUser = _userDetails.Id,
                                                        RecordedAction = "Opened Preferences"
                                                    });

            var preferences = new APreferences(_userDetails);
            ApplicationFrame.Navigate(preferences);
        }

        private void BtnLocations_Click(object sender, RoutedEventArgs e)
        {
            UserActions.RecordUserHistoryAction(new UserActions
                                                    {
                                                        AfUser = _userDetails.Id,
                                                        RecordedAction = "Opened AfLocationListing"
                                                    });
            AfLocationListing locationListing = new AfLocationListing(_userDetails);
            ApplicationFrame.Navigate(locationListing);
        }

        private void BtnGroups_Click(object sender, RoutedEventArgs e)
        {
            UserActions.RecordUserHistoryAction(new UserActions
                                                    {
                                                        AfUser = _userDetails.Id,
                                                        RecordedAction = "Opened AfGroupListing"
                                                    });
            AfGroupListing groupListing = new AfGroupListing(_userDetails);
            ApplicationFrame.Navigate(groupListing);
        }

        #endregion
        #endregion

    }
}
