/*
 * Win32 imports plus helpers for loading native exports, tracing and hex conversion. LoadProcAddr
 * reuses a DLL already loaded in the process or loads it from the assembly's folder, then wraps an
 * export in a delegate of the caller's type. SADebugLog writes a trace file only when a tracing
 * argument was given on the command line, deciding this once per process. BytesToHex and
 * HexToBytes convert byte arrays to and from lowercase hex text.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Security;
using System.Text;

namespace SytaFen.Utils
{
  public static class WIN
  {
    public const uint WM_COMMAND = 0x0111;

    [DllImport("kernel32.dll")]
    public static extern IntPtr GetModuleHandle(string lpModuleName);

    /// <summary>
    /// Returns the copied path length, or 0 on failure. nSize is the buffer capacity in characters.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint GetModuleFileName([In] IntPtr hModule,
                     [Out] StringBuilder lpFilename, [In][MarshalAs(UnmanagedType.U4)] int nSize);

    /// <summary>
    /// PostMessage queues the message and returns at once, while SendMessage waits until the window
    /// has processed it.
    /// </summary>
    [DllImport("user32.dll")]
    public static extern int PostMessage(IntPtr hWnd, uint Msg, UIntPtr wParam, IntPtr lParam);
    [DllImport("user32.dll")]
    public static extern int SendMessage(IntPtr hWnd, uint Msg, UIntPtr wParam, IntPtr lParam);

    [DllImport("kernel32.dll")]
    public static extern IntPtr LoadLibrary(string dllName);

    [DllImport("kernel32.dll")]
    public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);
    [DllImport("user32.dll")]
    public static extern IntPtr GetFocus();


    /// <summary>
    /// A module already loaded anywhere in the process is used first. Otherwise the DLL is loaded
    /// from the folder of this assembly, or from that folder with "64" appended when the process is
    /// 64-bit and such a folder exists. Example: "dir\bin" becomes "dir\bin64". A missing file or
    /// failed load returns null.
    /// </summary>
    public static T LoadProcAddr<T>(string dllName, string procName) where T:class
    {
      WIN.SADebugLog("Before call function " + procName);
      IntPtr mod_ptr = WIN.GetModuleHandle(dllName);
      if (mod_ptr == System.IntPtr.Zero)
      {
        WIN.SADebugLog("Before load library " + dllName);
        string currDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        // IntPtr.Size is 8 only in a 64-bit process.
        if(System.IntPtr.Size == 8 && System.IO.Directory.Exists(currDir + "64"))
        {
          currDir = currDir + "64";
        }
        string dllPath = currDir + System.IO.Path.DirectorySeparatorChar + dllName;
        if (!System.IO.File.Exists(dllPath))
        {
          WIN.SADebugLog("Library " + dllPath + " does not exist");
          return default(T);
        }
        mod_ptr = WIN.LoadLibrary(dllPath);
        if (mod_ptr == System.IntPtr.Zero)
        {
          WIN.SADebugLog("Failed load library " + dllPath);
          return default(T);
        }
        WIN.SADebugLog("After load library " + dllName);
      }
      // A missing export gives IntPtr.Zero here, and null is returned as for a missing library.
      IntPtr funcIP = WIN.GetProcAddress(mod_ptr, procName);
      WIN.SADebugLog("Function \"" + procName + "\" address is " + funcIP.ToString());
      if (funcIP == System.IntPtr.Zero)
      {
        return default(T);
      }

      // T must be a delegate type matching the export, otherwise GetDelegateForFunctionPointer
      // throws.
      object result = System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(funcIP, typeof(T));
      return result as T;
    }

    /// <summary>
    /// Three states: null means the command line has not been checked yet, after which the result
    /// sticks for the process.
    /// </summary>
    static bool? log = null;
    public static void SADebugLog(string msg)
    {
      if (log == null)
      {
        log = false;
        foreach (string arg in System.Environment.GetCommandLineArgs())
        {
          // Any argument starting with this prefix enables tracing, whatever level follows it.
          if (arg.StartsWith("sa:traceloglevel:"))
          {
            log = true;
            break;
          }
        }
      }
      if (log != true)
        return;
      string path = System.Environment.GetFolderPath
        (System.Environment.SpecialFolder.ApplicationData);
      path += @"\Sql Assistant\10.0\sytaFen.log";
      // Opened in append mode and closed on every call, so each message costs a file open; a
      // missing folder is created first.
      System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
      using (System.IO.StreamWriter stream
                = new System.IO.StreamWriter(path, true))
      {
        stream.Write("C#: " + msg + "\n");
      }
    }

    /// <summary>
    /// Each byte becomes two lowercase hex digits, high nibble first. Digits 0 to 9 add 0x30.
    /// Values 10 to 15 add 0x37 + 0x20 = 0x57, so 10 maps to 'a'. Example: {0xAF} gives "af".
    /// </summary>
    public static string BytesToHex(byte[] bytes)
    {
      char[] c = new char[bytes.Length * 2];
      byte b;
      // cx moves twice per byte, once inside the body and once in the loop step.
      for (int bx = 0, cx = 0; bx < bytes.Length; ++bx, ++cx)
      {
        b = ((byte)(bytes[bx] >> 4));
        c[cx] = (char)(b > 9 ? b + 0x37 + 0x20 : b + 0x30);

        b = ((byte)(bytes[bx] & 0x0F));
        c[++cx] = (char)(b > 9 ? b + 0x37 + 0x20 : b + 0x30);
      }
      return new string(c);
    }

    /// <summary>
    /// Parses pairs of hex digits, accepting upper or lower case. An empty or odd-length string
    /// returns an empty array rather than throwing. Example: "0aFF" gives {0x0A, 0xFF}.
    /// </summary>
    public static byte[] HexToBytes(string str)
    {
      if (str.Length == 0 || str.Length % 2 != 0)
        return new byte[0];

      byte[] buffer = new byte[str.Length / 2];
      char c;
      for (int bx = 0, sx = 0; bx < buffer.Length; ++bx, ++sx)
      {
        // Convert first half of byte
        c = str[sx];
        // Characters above 'Z' are treated as lowercase letters, those above '9' as uppercase
        // letters, and the rest as decimal digits.
        buffer[bx] = (byte)((c > '9' ? (c > 'Z' ? (c - 'a' + 10) : (c - 'A' + 10)) : (c - '0')) << 4);

        // Convert second half of byte
        c = str[++sx];
        buffer[bx] |= (byte)(c > '9' ? (c > 'Z' ? (c - 'a' + 10) : (c - 'A' + 10)) : (c - '0'));
      }
      return buffer;
    }


  }
}
