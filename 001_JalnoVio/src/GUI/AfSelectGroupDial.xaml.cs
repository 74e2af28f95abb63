/*
 * A dialog that picks a group from a Telerik combo box and reports the result through public
 * fields, which the caller reads after ShowDialog. Cancelled starts true and only Submit clears
 * it, so Cancel leaves it set. On load, the system menu style bit is removed through user32, which
 * removes the title bar close button.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Telerik.Windows.Controls;

namespace JalnoVio.GUI
{
    public partial class AfSelectGroupDial : IDisposable
    {
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
        


        public int SelectedGroupId;
        
        public bool Cancelled = true;
        public AfSelectGroupDial()
        {
            InitializeComponent();
            RadComboGroupSelect.SelectedIndex = 0;
        }

        public void Dispose()
        {
            // Only resets SelectedGroupId to -1, so the caller must read the id before the dialog
            // is disposed.
            SelectedGroupId = -1;
        }

        private void BtnSubmit_Click(object sender, RoutedEventArgs e)
        {
            Cancelled = false;
            // A null selection gives -1; otherwise the selected value's text is parsed as an int.
            if(RadComboGroupSelect.SelectedValue != null)
                SelectedGroupId = int.Parse(RadComboGroupSelect.SelectedValue.ToString());
            else SelectedGroupId = -1;
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            //Disable the close Window icon
            IntPtr windowHandle = new WindowInteropHelper(this).Handle;
            SetWindowLong(windowHandle, GWL_STYLE, GetWindowLong(windowHandle, GWL_STYLE) & ~WS_SYSMENU);
        }
    }
}
