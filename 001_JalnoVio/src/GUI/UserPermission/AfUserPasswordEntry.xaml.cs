/*
 * Shows a WPF dialog that asks for a password twice and rejects blank, whitespace-only or
 * mismatched entries with a message box. On success it enciphers the password into ReturnPassword,
 * sets PasswordSaved and closes, while the close button clears PasswordSaved. On load it removes
 * the window's system menu.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace JalnoVio.GUI.UserPermission
{
	/// <summary>
	/// Interaction logic for AfUserPasswordEntry.xaml
	/// </summary>
	public partial class AfUserPasswordEntry : Window, IDisposable
	{
		private const int GWL_STYLE = -16;
		/// <summary>
		/// Win32 system-menu style bit, cleared in Window_Loaded_1 so the caption has no system
		/// menu.
		/// </summary>
		private const int WS_SYSMENU = 0x80000;
		[DllImport("user32.dll", SetLastError = true)]
		private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
		[DllImport("user32.dll")]
		static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

		public string ReturnPassword { get; set; }

		/// <summary>
		/// Read after the dialog closes to tell a save from a cancel.
		/// </summary>
		public bool PasswordSaved { get; set; }

		public AfUserPasswordEntry()
		{
			InitializeComponent();
		}

		private void BtnSaveClose_Click(object sender, RoutedEventArgs e)
		{
			string Pw1;
			string Pw2;
			string EncryptedPwd;

			// check not blank
			Pw1 = TxtPassword1.Password;
			// Whitespace-only input is rejected as blank too.
			if (string.IsNullOrWhiteSpace(Pw1))
			{
				Xceed.Wpf.Toolkit.MessageBox.Show("Password cannot be blank", "Password Entry Error", MessageBoxButton.OK, MessageBoxImage.Stop);
				return;
			}

			Pw2 = TxtPassword2.Password;
			if (string.IsNullOrWhiteSpace(Pw2))
			{
				Xceed.Wpf.Toolkit.MessageBox.Show("Password cannot be blank", "Password Entry Error", MessageBoxButton.OK, MessageBoxImage.Stop);
				return;
			}

			// compare entries
			if (Pw1 != Pw2)
			{
				Xceed.Wpf.Toolkit.MessageBox.Show("Password entered do not match, please try again", "Password Entry Error", MessageBoxButton.OK, MessageBoxImage.Stop);
				return;
			}

			// encipher password
			JalnoVio.Authentication.PasswordActions pa = new Authentication.PasswordActions();
			// Only the enciphered form is stored in ReturnPassword.
			EncryptedPwd = pa.EncryptPassword(Pw1);

			// save to class property
			this.ReturnPassword = EncryptedPwd;
			this.PasswordSaved = true;

			// close
			Close();
		}

		public void Dispose()
		{
		}

		private void BtnClose_Click(object sender, RoutedEventArgs e)
		{
			this.PasswordSaved = false;
			Close();
		}

		private void Window_Loaded_1(object sender, RoutedEventArgs e)
		{
			var hwnd = new WindowInteropHelper(this).Handle;
			// Clears just the WS_SYSMENU bit and keeps the other style bits.
			SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
		}
	}
}
