/*
 * Takes a license key and validates it through LicenseHandler. Success or Close ends the whole
 * process. A link opens the offline licensing window modally. On load, the title-bar system menu
 * is removed.
 */
using System;
using System.Windows;
using JalnoVio.Licensing;

namespace JalnoVio.GUI
{
    /// <summary>
    /// Interaction logic for LicenseWindow.xaml
    /// </summary>
    public partial class LicenseWindow
    {
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;
        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
        private LicenseHandler _licenseHandler;

        public LicenseWindow()
        {
            InitializeComponent();
            _licenseHandler = new LicenseHandler();
        }

        private void BtnValidate_Click(object sender, RoutedEventArgs e)
        {
            // A blank or whitespace-only key is ignored without calling the handler.
            if (string.IsNullOrWhiteSpace(TxtLicense.Text)) return;

            if (_licenseHandler.License(TxtLicense.Text, true))
            {
                // Environment.Exit ends the whole process with code 0, not just this window.
                Environment.Exit(0);
            }

            // A key that fails validation is cleared so another can be typed.
            TxtLicense.Text = "";
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Environment.Exit(0);
        }

        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            IntPtr hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            // Clears WS_SYSMENU from the window style, so the title bar has no close box.
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
        }

        private void lblmanual_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var offlinewindow = new LicenseAfOffline
                                    {
                                        Owner = this,
                                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                                    };
            // Modal with this window as owner, so the license window waits until the offline
            // window closes.
            offlinewindow.ShowDialog();
        }
    }
}
