/*
 * Binds native functions at runtime. The kernel32 imports for module handles, library loading and
 * export lookup all feed LoadProcAddr, which resolves a named export of a DLL into a typed
 * delegate.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Reflection;
using System.Text;
using System.IO;

namespace SytaFen {
  public static class WIN {
    [DllImport("kernel32.dll", EntryPoint = "GetModuleHandle")]
    public static extern Int32 GetModuleHandle(string lpModuleName);

    [DllImport("kernel32.dll", EntryPoint = "GetModuleFileName", SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint GetModuleFileName([In] int hModule, [Out] StringBuilder lpFilename, [In, MarshalAs(UnmanagedType.U4)] int nSize);


    [DllImport("kernel32.dll", EntryPoint = "LoadLibrary")]
    public extern static int LoadLibrary(string dllName);

    [DllImport("kernel32.dll", EntryPoint = "GetProcAddress")]
    public extern static IntPtr GetProcAddress(int hModule, string procedureName);

    public static T LoadProcAddr<T>(string dllName, string procName) where T:class {
      int hMod = WIN.GetModuleHandle(dllName);
      // A zero handle means the module is not yet loaded, so it is loaded from the directory
      // containing the executing assembly.
      if(hMod == 0) hMod = WIN.LoadLibrary(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + dllName);
      IntPtr fPtr = WIN.GetProcAddress(hMod, procName);
      // T must be a delegate type for this conversion.
      return Marshal.GetDelegateForFunctionPointer(fPtr, typeof(T)) as T;
    }

  }
}
