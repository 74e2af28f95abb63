/*
 * Displays the about window: the licensed-to name comes from LicenseHandler, the icon is loaded
 * from the program folder, and a mouse press on the linked element hands the vendor link to
 * Process.Start.
 */
using System.IO;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using JalnoVio.Licensing;

namespace JalnoVio.GUI
{
    public partial class AfAbout
    {
        public AfAbout()
        {
            InitializeComponent();
            var getTheLicense = new LicenseHandler();

            // Uses the main module's folder rather than the working directory, so the icon path
            // resolves however the program is started.
            var thisApplicationFilePath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
            LblLicensedTo.Content = getTheLicense.CollectLicenseToName();
            img.Source = new BitmapImage(new System.Uri(thisApplicationFilePath + @"\res\abouticon.png"));
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.vendor.example/");
        }


    }
}
