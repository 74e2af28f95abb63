using System.Security.Principal;

namespace JalnoVioConfigurator.Configuration
{
    /// <summary>
    /// User Account Control state of the running process
    /// </summary>
    static class UacHelper
    {
        /// <summary>
        /// True when the process runs with administrator rights. Under UAC an administrator's
        /// unelevated token does not count as being in the Administrators role.
        /// </summary>
        public static bool IsProcessElevated
        {
            get
            {
                using (var identity = WindowsIdentity.GetCurrent())
                {
                    return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
                }
            }
        }
    }
}
