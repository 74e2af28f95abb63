/*
 * Asks for one line of text under a given title and header. ReturnString receives the text only
 * when Save is clicked.
 */
using System;
using System.Windows;

namespace JalnoVio.GUI
{
    /// <summary>
    /// Interaction logic for GeneralTextEntryDialoge.xaml
    /// </summary>
    public partial class GeneralTextEntryDialoge : IDisposable
    {
        /// <summary>
        /// Stays null unless Save was clicked, so null means the dialog was cancelled or closed.
        /// </summary>
        public string ReturnString; 
        public GeneralTextEntryDialoge(string title, string header)
        {
            InitializeComponent();
            TxtEntry.Focus();
            Title = title;
            LblHeader.Content = header;
        }

        public void Dispose()
        {
           
        }

        private void BtnSave(object sender, RoutedEventArgs e)
        {
            ReturnString = TxtEntry.Text;
            this.Close();
        }

        private void BtnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
