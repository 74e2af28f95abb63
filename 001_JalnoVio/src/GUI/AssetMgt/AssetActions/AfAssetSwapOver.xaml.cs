/*
 * Shows a dialog for choosing a second asset to swap with the asset in the passed AssetSwapObject.
 * The asset list is limited to AssetA's group. Replace writes the chosen asset and the
 * keep-options back into that object before closing. Cancel instead sets AssetA's id to -1. The
 * caller reads the object after the window closes.
 */
using System;
using System.Windows;
using System.Windows.Data;
using JalnoVio.AssetProcessing;

namespace JalnoVio.GUI.AssetMgt.AssetActions
{
    /// <summary>
    /// Interaction logic for AfAssetSwapOver.xaml
    /// </summary>
    public partial class AfAssetSwapOver : IDisposable
    {
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;
        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
        /// <summary>
        /// Public so the caller can read the results; the constructor replaces this default with
        /// the caller's object.
        /// </summary>
        public AssetSwapObject _transferobj = new AssetSwapObject();

        public AfAssetSwapOver(AssetSwapObject transferobj)
        {
            InitializeComponent();
            // AssetA must be set, because the label and the asset query below both read from it.
            if(transferobj.AssetA == null)
                throw new Exception("AssetA in Swapover Assets is null");

            _transferobj = transferobj;
            // The data provider's parameters are cleared and then given AssetA's group id, and
            // Refresh reruns the query, so the combo lists only that group's assets.
            LblAssetSwap1.Content = _transferobj.AssetA.AssetItems.AssetCommonName + " " + _transferobj.AssetA.AssetItems.AssetCode;

            ((ObjectDataProvider)FindResource("RadComboAssetSelect")).MethodParameters.Clear();
            ((ObjectDataProvider)FindResource("RadComboAssetSelect")).MethodParameters.Add(_transferobj.AssetA.GroupItems.GroupId);

            ((ObjectDataProvider)FindResource("RadComboAssetSelect")).Refresh();
        }

        private void BtnReplace_Click(object sender, RoutedEventArgs e)
        {
            // With nothing picked, the dialog stays open and AssetB is left unset.
            if (ComboAssets.SelectedValue == null)
            {
                MessageBox.Show("No Asset Selected");
                return;
            }
            // SelectedValue is the chosen asset's id, the Key of the combo's id and name pairs.
            _transferobj.AssetB = new Data().CollectOneAsset(int.Parse(ComboAssets.SelectedValue.ToString()));
            // The check boxes' nullable IsChecked values are copied as they are.
            _transferobj.MaintainNotes = chkNotes.IsChecked;
            _transferobj.MaintainLocation = chkInternalLocation.IsChecked;
            _transferobj.MaintainMedia = chkMedia.IsChecked;
            // An unset radio button counts as false, so the mode defaults to "overwrite".
            _transferobj.WriteMode =(radioAppend.IsChecked ?? false) ? "append" : "overwrite";

            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            
            _transferobj.AssetA.AssetItems.AssetId = -1;
            Close();
        }
        public void Dispose()
        {
           
        }

        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            IntPtr hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            // Clearing WS_SYSMENU from the window style removes the title-bar system menu and
            // close box.
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
        }
    }
}
