/*
 * Gathers the Windows API declarations that the add-in uses, along with three helpers built on
 * them. LoadProcAddr finds a native library, loading it from the managed assembly's folder if
 * needed, and returns one of its exports as a typed delegate. SADebugLog writes trace lines to a
 * file in the user's application data. It is enabled only by a command-line switch, which is
 * checked once per process. BytesToHex and HexToBytes convert between byte arrays and two-digit
 * hex strings.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;
using System.Security;

namespace SytaFen.Utils
{
    public static class WIN
    {
        [DllImport("kernel32.dll")]
        public static extern IntPtr GetModuleHandle(string lpModuleName);

        [DllImport("kernel32.dll", SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern uint GetModuleFileName([In] IntPtr hModule,
            [Out] StringBuilder lpFilename, [In][MarshalAs(UnmanagedType.U4)] int nSize);

        [DllImport("user32.dll")]
        public static extern Int32 PostMessage(IntPtr hWnd, uint Msg, UIntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern Int32 SendMessage(IntPtr hWnd, uint Msg, UIntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string dllName);

        [DllImport("kernel32.dll")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

        [DllImport("user32.dll")]
        public static extern System.IntPtr GetFocus();

        /// <summary>
        /// An already-loaded module is used as it is. Otherwise the library is loaded from the
        /// executing assembly's folder. Returns null when the file is missing, loading fails, or
        /// the export is missing.
        /// </summary>
        public static T LoadProcAddr<T>(string dllName, string procName) where T : class
        {
            SADebugLog("Before call function " + procName);

            IntPtr hModule = GetModuleHandle(dllName);
            if (hModule == IntPtr.Zero)
            {
                SADebugLog("Before load library " + dllName);

                string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // In a 64-bit process a sibling folder with "64" appended is preferred when it
                // exists. Example: "dir" becomes "dir64\SytaFen.dll".
                if (IntPtr.Size == 8 && Directory.Exists(path + "64"))
                {
                    path = path + "64";
                }
                path = path + Path.DirectorySeparatorChar + dllName;

                if (!File.Exists(path))
                {
                    SADebugLog("Library " + path + " does not exist");
                    return default(T);
                }

                hModule = LoadLibrary(path);
                if (hModule == IntPtr.Zero)
                {
                    SADebugLog("Failed load library " + path);
                    return default(T);
                }
                
                SADebugLog("After load library " + dllName);
            }

            // A missing export gives a zero pointer, which returns default(T) like the failures
            // above.
            IntPtr pProc = GetProcAddress(hModule, procName);
            SADebugLog("Function \"" + procName + "\" address is " + pProc);
            if (pProc == IntPtr.Zero)
            {
                return default(T);
            }

            // The pointer becomes a delegate of type T, so T must be a delegate type whose
            // signature matches the export.
            Delegate func = Marshal.GetDelegateForFunctionPointer(pProc, typeof(T));
            return func as T;
        }

        /// <summary>
        /// Null until the first SADebugLog call. The answer is then kept for the rest of the
        /// process.
        /// </summary>
        private static bool? log = null;

        public static void SADebugLog(string msg)
        {
            if (!log.HasValue)
            {
                log = false;
                // Any argument starting with this prefix enables logging, whatever follows it.
                foreach (var arg in Environment.GetCommandLineArgs()) if (arg.StartsWith("sa:traceloglevel:"))
                {
                    log = true;
                    break;
                }
            }
            if (!log.HasValue || !log.Value) return;

            // The directory is created if needed. The file is opened in append mode and closed for
            // each message.
            string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Sql Assistant\\10.0\\sytaFen.log";
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var file = new StreamWriter(path, true)) file.Write("C#: " + msg + "\n");
        }

        /// <summary>
        /// Writes two lowercase characters per byte, high nibble first. Example: 0x4F gives '4' (4
        /// + 0x30) and 'f' (15 + 0x61 - 10).
        /// </summary>
        public static string BytesToHex(byte[] bytes)
        {
            char[] c = new char[bytes.Length * 2];
            byte b;
            for (int bx = 0, ix = 0; bx < bytes.Length; ++bx, ++ix)
            {
                b = ((byte)(bytes[bx] >> 4));
                c[ix] = (char)(b > 9 ? b + (0x61 - 10) : b + 0x30);
                b = ((byte)(bytes[bx] & 0x0F));
                c[++ix] = (char)(b > 9 ? b + (0x61 - 10) : b + 0x30);
            }
            return new string(c);
        }

        public static byte[] HexToBytes(string str)
        {
            // An empty string or an odd length returns an empty array.
            if (str.Length == 0 || str.Length % 2 != 0) return new byte[0];

            byte[] buffer = new byte[str.Length / 2];
            char c;
            for (int bx = 0, sx = 0; bx < buffer.Length; ++bx, ++sx)
            {
                // Convert first half of byte
                c = str[sx];
                // Characters above 'Z' are read as lowercase letters, those above '9' as
                // uppercase. Example: 'F' gives 'F' - 'A' + 10 = 15.
                buffer[bx] = (byte)((c > '9' ? (c > 'Z' ? (c - 'a' + 10) : (c - 'A' + 10)) : (c - '0')) << 4);

                // Convert second half of byte
                c = str[++sx];
                buffer[bx] |= (byte)(c > '9' ? (c > 'Z' ? (c - 'a' + 10) : (c - 'A' + 10)) : (c - '0'));
            }
            return buffer;
        }
    }
}
