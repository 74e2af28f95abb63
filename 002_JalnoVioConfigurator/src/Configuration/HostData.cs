using System;
using Microsoft.Win32;

namespace JalnoVioConfigurator.Configuration
{
    /// <summary>
    /// Facts about the machine the configurator runs on
    /// </summary>
    static class HostData
    {
        /// <summary>
        /// The Windows product name, e.g. "Windows 7 Professional"; the version string when the
        /// registry does not hold one.
        /// </summary>
        public static string GetMachineOs()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
            {
                var productName = key != null ? key.GetValue("ProductName") as string : null;
                return productName ?? Environment.OSVersion.VersionString;
            }
        }
    }
}
