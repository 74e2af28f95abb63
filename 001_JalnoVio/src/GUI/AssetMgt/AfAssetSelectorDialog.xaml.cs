/*
 * Modal picker that returns an asset id to its caller through the public selectedAssetId field.
 * The constructor rebuilds the parameters of the RadComboAssetSelect ObjectDataProvider: the group
 * id, then the location id when limitByLocation is set, then the excluded ids when given. It then
 * refreshes the provider; the count and types of these parameters determine which method the
 * provider calls. An empty result disables the combo box and the assign button. On load, the
 * window's system menu is stripped, so the title bar has no close button.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace JalnoVio.GUI.AssetMgt
{
    /// <summary>
    /// Interaction logic for AfAssetSelectorDialog.xaml
    /// </summary>
    public partial class AfAssetSelectorDialog : IDisposable
    {

        /// <summary>
        /// Index of the window style value for GetWindowLong/SetWindowLong, and the style bit for
        /// the title-bar system menu.
        /// </summary>
        const int GWL_STYLE = -16;
        const int WS_SYSMENU = 0x80000;
        [DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// Read by the caller after the dialog closes: -1 after the close button, the chosen id
        /// after assign, and the default 0 if assign is pressed with nothing selected.
        /// </summary>
        public int selectedAssetId;

        public AfAssetSelectorDialog(string headerText, bool limitByLocation, List<int> dontShowIds, int groupId, int locationId)
        {
            InitializeComponent();
            LblHeader.Content = headerText;
            Title = headerText;
            ((ObjectDataProvider)(FindResource("RadComboAssetSelect"))).MethodParameters.Clear();
            ((ObjectDataProvider)(FindResource("RadComboAssetSelect"))).MethodParameters.Add(groupId);
            // Parameters are appended in order, so when the location is not used, the excluded id
            // list takes the second position.
            if (limitByLocation)
                ((ObjectDataProvider)(FindResource("RadComboAssetSelect"))).MethodParameters.Add(locationId);
            if (dontShowIds != null)
                ((ObjectDataProvider)(FindResource("RadComboAssetSelect"))).MethodParameters.Add(dontShowIds);
            ((ObjectDataProvider)(FindResource("RadComboAssetSelect"))).Refresh();
            // Checked straight after Refresh; an empty combo box leaves only the close button
            // usable.
            if (ComboAssets.Items.IsEmpty)
            {
                ComboAssets.IsEnabled = false;
                BtnAssign.IsEnabled = false;
                ComboAssets.ToolTip = "No Available Assets At This Location";
            }
        }

        private void BtnAssign_Click(object sender, RoutedEventArgs e)
        {
            if (ComboAssets.SelectedValue != null)
                selectedAssetId = int.Parse(ComboAssets.SelectedValue.ToString());
            Close();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            selectedAssetId = -1;
            Close();
        }

        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            var hwnd = new WindowInteropHelper(this).Handle;
            // The handle is valid by the time Loaded fires. Clearing WS_SYSMENU from the current
            // style removes the system menu and its close button.
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
        }
        #region Implementation of IDisposable

        /// <summary>
        /// The dialog holds nothing to release; Dispose lets callers create it in a using block.
        /// </summary>
        public void Dispose()
        {
        }
        #endregion
    }
}
