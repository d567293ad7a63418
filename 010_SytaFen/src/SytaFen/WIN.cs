/*
 * Declares the kernel32 functions used to load native libraries and to look up their exports as
 * typed delegates.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Runtime.InteropServices;

namespace SytaFen
{
    public static class WIN
    {
        [DllImport("kernel32")]
        public static extern int GetModuleHandle(
            string lpModuleName);

        [DllImport("kernel32", SetLastError = true)]
        [System.Security.SuppressUnmanagedCodeSecurity]
        public static extern uint GetModuleFileName(
            [In]          int hModule,
            [Out]         StringBuilder lpFilename,
            [In] [MarshalAs(UnmanagedType.U4)] int nSize);

        [DllImport("kernel32")]
        public static extern int LoadLibrary(
            string dllName);

        [DllImport("kernel32")]
        public static extern IntPtr GetProcAddress(
            int hModule,
            string procedureName);

        public static T LoadProcAddr<T>(string dllName, string procName) where T : class
        {
            // A module already loaded in the process is reused. Otherwise the DLL is loaded from
            // the folder of this assembly, not from the search path.
            int dllHandle = WIN.GetModuleHandle(dllName);
            if (dllHandle == 0)
                dllHandle = WIN.LoadLibrary(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + dllName);
            // A missing export gives a zero address, for which GetDelegateForFunctionPointer
            // throws, so callers see an exception rather than a null delegate.
            IntPtr addr = WIN.GetProcAddress(dllHandle, procName);
            return Marshal.GetDelegateForFunctionPointer(
                                addr,
                                typeof(T)) as T;
        }
    }
}
