using System;
using System.Windows;
using JalnoVio.Authentication;
using System.Windows.Input;

namespace JalnoVioConfigurator
{
    /// <summary>
    /// Interaction logic for PasswordPrompt.xaml
    /// </summary>
    public partial class PasswordPrompt : Window, IDisposable
    {
        #region Private Functions

        public PasswordPrompt(string headerText)
        {
            InitializeComponent();

            // Header Label Text
            LblHeader.Content = headerText;
            TxtPassword.Focus();
        }

        public void Dispose()
        {

        }

        #endregion /Private Functions
        #region Properties

        /// <summary>
        /// Set only on submit, so it stays null after Cancel or the close box.
        /// </summary>
        public string EnteredPassword;

        #endregion /Properties

        #region Handle Events

        /// <summary>
        /// Close the Form
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtnSubmit_Click(object sender, RoutedEventArgs e)
        {
            // Only the encrypted form is kept; a blank entry stays null, as after Cancel.
            EnteredPassword = string.IsNullOrWhiteSpace(TxtPassword.Password) ? null : (new PasswordActions().EncryptPassword(TxtPassword.Password));
            Close();
        }

        private void TxtPassword_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter goes through the same path as Submit; the handler ignores its arguments,
                // so nulls are passed.
                BtnSubmit_Click(null,null);
            }
        }

        #endregion /Handle Events
    }
}
