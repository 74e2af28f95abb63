/*
 * Reports whether a named assembly is registered in the global assembly cache. It does this
 * through the unmanaged assembly cache interface that fusion.dll exposes. AssemblyExist turns any
 * failed cache lookup into false by catching the FileNotFoundException that QueryAssemblyInfo
 * throws. A failure to create the cache object is raised as a different exception, which
 * AssemblyExist does not catch.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace JalnoVioConfigurator.Configuration
{
    class AssemblyExists
    {
        //USAGE : 
        //AssemblyExists.AssemblyExist("Microsoft.SqlServer.BatchParser").ToString()
        public static bool AssemblyExist(string assemblyname)
        {
            try
            {
                QueryAssemblyInfo(assemblyname);
                return true;
            }
            catch (FileNotFoundException)
            {
                return false;
            }


        }

        public static string QueryAssemblyInfo(string assemblyName)
        {
            var assemblyInfo = new AssemblyInfo
            {
                cchBuf = 512
            };
            // Fills the path buffer with cchBuf characters (512) so it matches the length the
            // cache is told it may write into.
            assemblyInfo.currentAssemblyPath = new String('c', assemblyInfo.cchBuf);
            IAssemblyCache assemblyCache;
            // A zero HRESULT means the cache object was created, and only then can it be queried.
            var hr = GacApi.CreateAssemblyCache(out assemblyCache, 0);
            if (hr == IntPtr.Zero)
            {
                hr = assemblyCache.QueryAssemblyInfo(0x00000001, assemblyName, ref assemblyInfo);
                try
                {
                    if (hr != IntPtr.Zero)
                    {
                        Marshal.ThrowExceptionForHR(hr.ToInt32());
                    }
                }
                catch (Exception)
                {
                    // Every failed lookup becomes FileNotFoundException, whatever its HRESULT, so
                    // AssemblyExist reads it as "not installed".
                    throw new FileNotFoundException();
                }
            }
            else
            {
                // Here the exception comes from the HRESULT itself, so it is not caught by
                // AssemblyExist.
                Marshal.ThrowExceptionForHR(hr.ToInt32());
            }
            // Returns the buffer after the cache has written to it.
            return assemblyInfo.currentAssemblyPath;
        }
    }

    class GacApi
    {
        /// <summary>
        /// The HRESULT comes back as an IntPtr, and callers compare it with IntPtr.Zero for
        /// success.
        /// </summary>
        [DllImport("fusion.dll", EntryPoint = "CreateAssemblyCache")]
        internal static extern IntPtr CreateAssemblyCache(out IAssemblyCache ppAsmCache, int reserved);
    }
}
