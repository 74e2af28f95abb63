/*
 * Declares the WPF application class, with an empty private constructor.
 */
using System.Windows;

namespace JalnoVio
{
    /// <summary>
    /// App
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Private, so only code inside App can create an instance.
        /// </summary>
        private App()
        {
        }
    }
}
