/*
 * Declares kernel32 and user32 imports and uses them to bind exported native functions to
 * delegates, loading the DLL from the assembly's folder when the process does not already have it.
 * Each binding step is traced by SADebugLog, which writes to a log file only when the process was
 * started with a "sa:traceloglevel:" argument. Hex helpers convert byte arrays to lowercase hex
 * text and back.
 */
namespace SytaFen.Utils
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Text;

    public static class WIN
    {
        /// <summary>
        /// Stays null until the first SADebugLog call, which scans the command line once and stores
        /// the result for all later calls.
        /// </summary>
        private static bool? log = null;

        [DllImport("kernel32.dll", EntryPoint = "GetModuleHandle")]
        public static extern IntPtr GetModuleHandle(string lpModuleName);

        [DllImport("kernel32.dll", EntryPoint = "GetModuleFileName", SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern uint GetModuleFileName([In] IntPtr hModule, [Out] StringBuilder lpFilename, [In] [MarshalAs(UnmanagedType.U4)] int nSize);

        [DllImport("user32.dll", EntryPoint = "PostMessage")]
        public static extern int PostMessage(IntPtr hWnd, uint Msg, UIntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        public static extern int SendMessage(IntPtr hWnd, uint Msg, UIntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary")]
        public static extern IntPtr LoadLibrary(string dllName);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

        [DllImport("user32.dll", EntryPoint = "GetFocus")]
        public static extern IntPtr GetFocus();

        /// <summary>
        /// Returns null, the default for a reference type, when the library cannot be found or
        /// loaded or when the export is missing. A library loaded here stays loaded, so later calls
        /// find it through GetModuleHandle.
        /// </summary>
        public static T LoadProcAddr<T>(string dllName, string procName) where T : class
        {
            SADebugLog("Before call function " + procName);
            IntPtr module = GetModuleHandle(dllName);
            if (module == IntPtr.Zero)
            {
                SADebugLog("Before load library " + dllName);
                string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // In a 64-bit process, a sibling folder with "64" appended is preferred when it
                // exists; for example, C:\App\bin becomes C:\App\bin64.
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
                module = LoadLibrary(path);
                if (module == IntPtr.Zero)
                {
                    SADebugLog("Failed load library " + path);
                    return default(T);
                }
                SADebugLog("After load library " + dllName);
            }
            // A missing export gives IntPtr.Zero here, and null is returned as for a missing library.
            IntPtr procAddress = GetProcAddress(module, procName);
            SADebugLog("Function \"" + procName + "\" address is " + procAddress.ToString());
            if (procAddress == IntPtr.Zero)
            {
                return default(T);
            }
            // T must be a delegate type that matches the export's signature, and the converted
            // delegate is cast back to T.
            Delegate proc = Marshal.GetDelegateForFunctionPointer(procAddress, typeof(T));
            return proc as T;
        }

        public static void SADebugLog(string msg)
        {
            if (!log.HasValue)
            {
                log = false;
                foreach (string arg in Environment.GetCommandLineArgs())
                {
                    if (arg.StartsWith("sa:traceloglevel:"))
                    {
                        log = true;
                        break;
                    }
                }
            }

            // log is a bool?, so this returns in every case except when tracing was switched on.
            if (log != true)
            {
                return;
            }

            // The folder is created when it is missing, so the StreamWriter constructor finds it.
            string logPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Sql Assistant\\10.0\\sytaFen.log";
            Directory.CreateDirectory(Path.GetDirectoryName(logPath));
            // Opening the file in append mode for each message keeps earlier entries and closes
            // the file after every write.
            using (StreamWriter writer = new StreamWriter(logPath, true))
            {
                writer.Write("C#: " + msg + "\n");
            }
        }

        public static string BytesToHex(byte[] bytes)
        {
            // Each byte yields two characters, high nibble first.
            char[] chars = new char[bytes.Length * 2];
            byte nibble;
            // c advances once in the loop header and once more through ++c, so it moves two
            // characters per byte.
            for (int i = 0, c = 0; i < bytes.Length; i++, c++)
            {
                nibble = (byte)(bytes[i] >> 4);
                // Values 10 to 15 get 55 + 32 = 87 added, giving lowercase 'a' to 'f', and values
                // 0 to 9 get 48, giving '0' to '9'. Example: 0x3F gives "3f".
                chars[c] = (char)(nibble > 9 ? nibble + 55 + 32 : nibble + 48);
                nibble = (byte)(bytes[i] & 15);
                chars[++c] = (char)(nibble > 9 ? nibble + 55 + 32 : nibble + 48);
            }
            return new string(chars);
        }

        public static byte[] HexToBytes(string str)
        {
            // An empty or odd-length string gives an empty array rather than an error.
            if (str.Length == 0 || str.Length % 2 != 0)
            {
                return new byte[0];
            }
            byte[] bytes = new byte[str.Length / 2];
            char ch;
            for (int i = 0, c = 0; i < bytes.Length; i++, c++)
            {
                ch = str[c];
                // Characters above 'Z' are taken as lowercase letters and those above '9' as
                // uppercase letters, so both cases decode. Example: "3F" gives (3 << 4) | 15 =
                // 0x3F.
                bytes[i] = (byte)((ch > '9' ? ch > 'Z' ? ch - 'a' + 10 : ch - 'A' + 10 : ch - '0') << 4);
                ch = str[++c];
                bytes[i] |= (byte)(ch > '9' ? ch > 'Z' ? ch - 'a' + 10 : ch - 'A' + 10 : ch - '0');
            }
            return bytes;
        }
    }
}
