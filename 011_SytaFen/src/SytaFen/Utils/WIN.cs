/*
 * Provides Win32 interop for the managed side: P/Invoke declarations for module, message and focus
 * calls, binding of native exports to delegates, an opt-in debug log, and hex conversion of byte
 * arrays. LoadProcAddr reuses a module already in the process or loads it from beside this
 * assembly. It reports each step to SADebugLog, which writes only when the process was started
 * with a trace argument.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;
using System.Security;

namespace SytaFen.Utils
{
    public static class WIN
    {
        [DllImport("kernel32.dll")]
        public static extern IntPtr GetModuleHandle(string lpModuleName);

        [DllImport("kernel32", SetLastError = true), SuppressUnmanagedCodeSecurity]
        public static extern uint GetModuleFileName([In] IntPtr hModule, [Out] StringBuilder lpFilename, [In, MarshalAs(UnmanagedType.U4)] int nSize);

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
        /// Returns null, not an exception, when the DLL file is absent, LoadLibrary fails or the
        /// export is missing; a module loaded here is found by GetModuleHandle on later calls.
        /// </summary>
        public static T LoadProcAddr<T>(string dllName, string procName) where T : class
        {
            SADebugLog("Before call function " + procName);
            IntPtr hDLL = GetModuleHandle(dllName);
            if (hDLL == IntPtr.Zero)
            {
                SADebugLog("Before load library " + dllName);
                string sPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // In a 64-bit process (IntPtr.Size 8), a sibling folder named like this assembly's
                // folder plus 64 is preferred when it exists, so an assembly in bin looks in
                // bin64.
                if (IntPtr.Size == 8 && Directory.Exists(sPath + "64"))
                {
                    sPath = sPath + "64";
                }
                sPath = sPath + Path.DirectorySeparatorChar + dllName;
                if (!File.Exists(sPath))
                {
                    SADebugLog("Library " + sPath + " does not exist");
                    return null;
                }
                hDLL = LoadLibrary(sPath);
                if (hDLL == IntPtr.Zero)
                {
                    SADebugLog("Failed load library " + sPath);
                    return null;
                }
                SADebugLog("After load library " + dllName);
            }
            IntPtr fnAddr = GetProcAddress(hDLL, procName);
            SADebugLog("Function \"" + procName + "\" address is " + fnAddr.ToString());
            // A zero address from GetProcAddress (no such export) gives null, as a missing library does.
            if (fnAddr == IntPtr.Zero)
            {
                return null;
            }
            Delegate del = Marshal.GetDelegateForFunctionPointer(fnAddr, typeof(T));
            return del as T;
        }
        /// <summary>
        /// Tri-state cache that stays null until the first SADebugLog call scans the command line,
        /// then keeps that result for the life of the process.
        /// </summary>
        static bool? log = null;

        /// <summary>
        /// Any argument starting with sa:traceloglevel: turns logging on, whatever follows the
        /// prefix; without one, every call after the first scan returns at once.
        /// </summary>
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
            if (log != true) return;
            // Appends to the log file each time. If the folder does not exist, it is created first.
            string fileName = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Sql Assistant\10.0\sytaFen.log";
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            using (StreamWriter fw = new StreamWriter(fileName, true))
            {
                fw.Write("C#: " + msg + "\n");
            }
        }

        /// <summary>
        /// Produces two lowercase hex digits per byte, high nibble first: 0 to 9 add 0x30 ('0'),
        /// and 10 to 15 add 0x37 + 0x20 = 0x57, so 10 becomes 'a'. Example: { 0x3F, 0xA0 } gives
        /// 3fa0, and an empty array gives an empty string.
        /// </summary>
        public static string BytesToHex(byte[] bytes)
        {
            char[] chars = new char[bytes.Length * 2];
            byte x;
            int i = 0, j = 0;
            while (i < bytes.Length)
            {
                x = (byte)(bytes[i] >> 4);
                chars[j] = (char)(x > 9 ? x + 0x37 + 0x20 : x + 0x30);
                x = (byte)(bytes[i] & 0x0F);
                chars[++j] = (char)(x > 9 ? x + 0x37 + 0x20 : x + 0x30);
                i++; j++;
            }
            return new string(chars);
        }
        /// <summary>
        /// Reverses BytesToHex and accepts both cases: a character above '9' and above 'Z' is read
        /// as lowercase, otherwise as uppercase, so 3F and 3f both give { 0x3F }. An empty or
        /// odd-length string returns an empty array, not a partial result.
        /// </summary>
        public static byte[] HexToBytes(string str)
        {
            if (str.Length == 0 || (str.Length % 2) != 0)
                return new byte[0];

            byte[] buffer = new byte[str.Length / 2];
            char c;
            int i = 0, j = 0;
            // j moves two characters per output byte, once through ++j and once at the end of the
            // loop.
            while (i < buffer.Length)
            {
                c = str[j];
                buffer[i] = (byte)((c > '9' ? (c > 'Z' ? (c - 'a') + 10 : (c - 'A') + 10) : (c - '0')) << 4);

                c = str[++j];
                buffer[i] |= (byte)(c > '9' ? (c > 'Z' ? (c - 'a') + 10 : (c - 'A') + 10) : (c - '0'));
                i++; j++;
            }
            return buffer;
        }
    }
}
