/*
 * Shows one infrastructure record read-only, with its optional custom reference fields. The
 * constructor loads the custom field captions from AFWideSettings and stores the record id. It
 * then calls DefineCustomReferences to caption or hide each custom label and text box pair. Last,
 * PopulateForm fetches the record through AssetProcessing.Data and copies its properties into the
 * text boxes. The captions must be loaded before DefineCustomReferences runs, and the id must be
 * stored before PopulateForm reads it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using JalnoVio.Globals;
using JalnoVio.LocationProcessing;

namespace JalnoVio.GUI.AssetMgt
{
    /// <summary>
    /// Interaction logic for AfAssetInfrastructureView.xaml
    /// </summary>
    public partial class AfAssetInfrastructureView: Window
    {
        /// <summary>
        /// Id of the record to show; set once in the constructor before PopulateForm uses it.
        /// </summary>
        private readonly int _infrastructureId;
        /// <summary>
        /// Caption per custom field key; a blank caption hides that field's label and text box.
        /// </summary>
        private Dictionary<string, string> _customFields;

        public AfAssetInfrastructureView(int infrastructureId)
        {
            InitializeComponent();
            _customFields = AFWideSettings.ReturnCustomFields();
            _infrastructureId = infrastructureId;
            // Hidden pairs still receive text from PopulateForm but stay collapsed, so the order
            // of these two calls does not change what is visible.
            DefineCustomReferences();
            PopulateForm();
        }

        private void DefineCustomReferences()
        {
            // Each key is read with the dictionary indexer, so every key used here must be present
            // or a KeyNotFoundException is thrown. A null, empty or whitespace-only caption
            // collapses both the label and its text box. The third custom reference uses
            // infracustomfield5, while field3 and field4 caption the local and main account number
            // pairs.
            if (!string.IsNullOrWhiteSpace(_customFields["infracustomfield1"]))
                LblCstmRef1.Content = _customFields["infracustomfield1"];
            else
            {
                LblCstmRef1.Visibility = System.Windows.Visibility.Collapsed;
                TxtCustmRef1.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (!string.IsNullOrWhiteSpace(_customFields["infracustomfield2"]))
                LblCustmRef2.Content = _customFields["infracustomfield2"];
            else
            {
                LblCustmRef2.Visibility = System.Windows.Visibility.Collapsed;
                TxtCustmRef2.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (!string.IsNullOrWhiteSpace(_customFields["infracustomfield5"]))
                LblCustmRef3.Content = _customFields["infracustomfield5"];
            else
            {
                LblCustmRef3.Visibility = System.Windows.Visibility.Collapsed;
                TxtCustmRef3.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (!string.IsNullOrWhiteSpace(_customFields["infracustomfield3"]))
                Lbl_LocalAccountNo.Content = _customFields["infracustomfield3"];
            else
            {
                Lbl_LocalAccountNo.Visibility = System.Windows.Visibility.Collapsed;
                TxtLocalAccNumber1.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (!string.IsNullOrWhiteSpace(_customFields["infracustomfield4"]))
                Lbl_MainAccountNo.Content = _customFields["infracustomfield4"];
            else
            {
                Lbl_MainAccountNo.Visibility = System.Windows.Visibility.Collapsed;
                TxtMainAccNumber1.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void PopulateForm()
        {
            var data = new AssetProcessing.Data();
            // The record is fetched once per window, and its values are copied as they are, with
            // no formatting.
            var infrastructure = data.CollectOneInfrastucture(_infrastructureId);
            TxtDialerNumber1.Text = infrastructure.DailerNumber;
            TxtGateway1.Text = infrastructure.Gateway;
            TxtHostname1.Text = infrastructure.Hostname;
            TxtLocalAccNumber1.Text = infrastructure.AccountNumberLocal;
            TxtMainAccNumber1.Text = infrastructure.AccountNumberTelco;
            TxtPassword1.Text = infrastructure.Password;
            TxtRouterHostname1.Text = infrastructure.RouterHostName;
            TxtWanAddress1.Text = infrastructure.WanAddress;
            Txtsubnet1.Text = infrastructure.Subnet;
            TxtConnectionType.Text = infrastructure.ConnectionTypeName;
            TxtCustmRef1.Text = infrastructure.Custmfield1;
            TxtCustmRef2.Text = infrastructure.Custmfield2;
            TxtCustmRef3.Text = infrastructure.Custmfield3;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
