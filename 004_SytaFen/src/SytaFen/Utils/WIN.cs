/*
 * Holds Win32 imports plus helpers around them. LoadProcAddr turns a DLL export into a typed
 * delegate, loading the DLL from beside the executing assembly when it is not already in the
 * process. SADebugLog appends trace lines to a file only when the process was started with a
 * tracing argument, and BytesToHex and HexToBytes convert between bytes and lowercase or
 * mixed-case hex text.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Security;

namespace SytaFen.Utils {
    public static class WIN {
        /// <summary>
        /// Null until the first SADebugLog call, which scans the command line once and caches the
        /// answer.
        /// </summary>
        private static bool? log = null;

        [DllImport("kernel32.dll")]
        public static extern IntPtr GetModuleHandle(string lpModuleName);

        [DllImport("kernel32.dll", SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern UInt32 GetModuleFileName([In] IntPtr hModule, [Out] StringBuilder lpFilename, [In] [MarshalAs(UnmanagedType.U4)] int nSize);

        [DllImport("user32.dll")]
        public static extern int PostMessage(IntPtr hWnd, UInt32 Msg, UIntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, UInt32 Msg, UIntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(String dllName);

        [DllImport("kernel32.dll")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, String procedureName);

        [DllImport("user32.dll")]
        public static extern IntPtr GetFocus();

        /// <summary>
        /// Returns null when the DLL can't be found or loaded, or the export doesn't exist, so
        /// callers must allow for a null delegate.
        /// </summary>
        public static T LoadProcAddr<T>(String dllName, String procName) where T : class {
            IntPtr module;
            IntPtr procAddr;
            Object procObj;

            SADebugLog("Before call function " + procName);
            // A module already loaded under this name is reused, so the DLL is loaded from disk at
            // most once per process.
            module = WIN.GetModuleHandle(dllName);
            if (module == IntPtr.Zero) {
                SADebugLog("Before load library " + dllName);
                String asmDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // A 64-bit process prefers a sibling folder with "64" appended: for a folder
                // "dir", "dir64" is used if it exists.
                if (IntPtr.Size == 8 && Directory.Exists(asmDir + "64"))
                    asmDir = asmDir + "64";
                String dllPath = asmDir + Path.DirectorySeparatorChar + dllName;
                if (!File.Exists(dllPath)) {
                    SADebugLog("Library " + dllPath + " does not exist");
                    return null;
                }
                module = WIN.LoadLibrary(dllPath);
                if (module == IntPtr.Zero) {
                    SADebugLog("Failed load library " + dllPath);
                    return null;
                }
                SADebugLog("After load library " + dllName);
            }
            procAddr = WIN.GetProcAddress(module, procName);
            SADebugLog("Function \"" + procName + "\" address is " + procAddr.ToString());
            // A missing export gives a zero address, which returns null like the failures above.
            if (procAddr == IntPtr.Zero) return null;
            // Wraps the raw address in a delegate of type T, whose signature has to match the
            // export for the call to work.
            procObj = Marshal.GetDelegateForFunctionPointer(procAddr, typeof(T));

            return procObj as T;
        }

        public static void SADebugLog(String msg) {
            if (!log.HasValue) {
                log = false;
                // Any argument beginning "sa:traceloglevel:" turns tracing on for the rest of the
                // process.
                foreach (String s in Environment.GetCommandLineArgs()) {
                    if (s.StartsWith("sa:traceloglevel:")) {
                        log = true;
                        break;
                    }
                }
            }
            if (!log.GetValueOrDefault() || !log.HasValue) return;
            // Lines go to a fixed file under the roaming application data folder, created with its
            // folder on first write.
            String logFileName = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Sql Assistant\\10.0\\sytaFen.log";
            Directory.CreateDirectory(Path.GetDirectoryName(logFileName));
            // The file is opened in append mode and closed after each line, so every line is
            // written before the call returns.
            using (var logFile = new StreamWriter(logFileName, true)) {
                logFile.Write("C#: " + msg + "\n");
            }
        }

        /// <summary>
        /// Each byte becomes two lowercase hex digits, high nibble first; j advances twice per
        /// byte. An empty array gives "".
        /// </summary>
        public static String BytesToHex(byte[] bytes) {
            char[] c = new char[bytes.Length * 2];
            byte b;
            for (int i = 0, j = 0; i < bytes.Length; i++, j++) {
                b = (byte)(bytes[i] >> 4);
                // Digits above 9 are offset to 'a'..'f': 10 + 0x57 is 'a', so 0x3A gives "3a".
                c[j] = (char)(b > 9 ? b + 0x37 + 0x20 : b + 0x30);
                b = (byte)(bytes[i] & 0xF);
                c[++j] = (char)(b > 9 ? b + 0x37 + 0x20 : b + 0x30);
            }
            return new String(c);
        }

        public static byte[] HexToBytes(String str) {
            // Empty or odd-length input returns an empty array rather than throwing.
            if (str.Length == 0 || (str.Length % 2) != 0)
                return new byte[0];

            byte[] outBytes = new byte[str.Length / 2];
            char c;
            for (int x = 0, i = 0; i < outBytes.Length; i++, x++) {
                c = str[x];
                // Accepts both cases: "3A" gives ('3' - '0') << 4 = 0x30, then 'A' - 'A' + 10 =
                // 10, so the byte is 0x3A.
                outBytes[i] = (byte)((c > '9' ? (c > 'Z' ? (c - 'a' + 10) : (c - 'A' + 10)) : (c - '0')) << 4);
                c = str[++x];
                outBytes[i] |= (byte)(c > '9' ? (c > 'Z' ? (c - 'a' + 10) : (c - 'A' + 10)) : (c - '0'));
            }
            return outBytes;
        }
    }
}
