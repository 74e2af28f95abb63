/*
 * Offers the offline licensing steps: Export passes the typed serial to ExportSurety, and Import
 * calls ApplyValidatedSurety. Both use one LicenseHandler kept for the window's lifetime.
 */
using System.Windows;
using JalnoVio.Licensing;

namespace JalnoVio.GUI
{
    /// <summary>
    /// Interaction logic for LicenseAfOffline.xaml
    /// </summary>
    public partial class LicenseAfOffline
    {
        private readonly LicenseHandler _manuallicense = new LicenseHandler();
        
        public LicenseAfOffline()
        {
            InitializeComponent();
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            _manuallicense.ExportSurety(txtofflineserial.Text);
        }

        private void BtnImport_Click(object sender, RoutedEventArgs e)
        {
            _manuallicense.ApplyValidatedSurety();
        }
    }
}
