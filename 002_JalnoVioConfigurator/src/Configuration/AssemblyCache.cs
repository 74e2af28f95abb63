using System;
using System.Runtime.InteropServices;

namespace JalnoVioConfigurator.Configuration
{
    /// <summary>
    /// The fusion.dll IAssemblyCache COM interface, returned by CreateAssemblyCache. The methods
    /// keep the interface's order up to QueryAssemblyInfo, the one AssemblyExists calls, and return
    /// the HRESULT.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("e707dcde-d1cd-11d2-bab9-00c04f8eceae")]
    interface IAssemblyCache
    {
        [PreserveSig]
        IntPtr UninstallAssembly(int flags, [MarshalAs(UnmanagedType.LPWStr)] string assemblyName, IntPtr refData, out int disposition);

        [PreserveSig]
        IntPtr QueryAssemblyInfo(int flags, [MarshalAs(UnmanagedType.LPWStr)] string assemblyName, ref AssemblyInfo assemblyInfo);
    }

    /// <summary>
    /// The fusion ASSEMBLY_INFO structure filled by IAssemblyCache.QueryAssemblyInfo
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct AssemblyInfo
    {
        public int cbAssemblyInfo;
        public int assemblyFlags;
        public long assemblySizeInKB;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string currentAssemblyPath;
        public int cchBuf;
    }
}
