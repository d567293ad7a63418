/*
 * Holds Win32 imports and small helpers. LoadProcAddr turns a named export of a native DLL into a
 * typed delegate, loading the DLL from beside this assembly when it is not already in the process.
 * SADebugLog appends to a log file only when the process was started with a matching argument, and
 * two routines convert between bytes and hex text.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace SytaFen.Utils
{
	public static class WIN
	{
		[DllImport("kernel32.dll")]
		public static extern IntPtr GetModuleHandle(string lpModuleName);

		[DllImport("kernel32.dll", CharSet = CharSet.Auto, EntryPoint = "GetModuleFileName", SetLastError = true), SuppressUnmanagedCodeSecurity]
		public static extern uint GetModuleFileName([In] IntPtr hModule, [Out] StringBuilder lpFilename, [In, MarshalAs(UnmanagedType.U4)] int nSize);

		[DllImport("user32.dll")]
		public static extern int PostMessage(IntPtr hWnd, uint Msg, UIntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll")]
		public static extern int SendMessage(IntPtr hWnd, uint Msg, UIntPtr wParam, IntPtr lParam);

		[DllImport("kernel32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr LoadLibrary(string dllName);

		[DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
		public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

		[DllImport("user32.dll")]
		public static extern IntPtr GetFocus();

		public static T LoadProcAddr<T>(string dllName, string procName) where T : class
		{
			SADebugLog("Before call function " + procName);
			// A module already in the process is reused, so the folder lookup runs only while it
			// is not loaded.
			IntPtr hModule = GetModuleHandle(dllName);

			if (hModule == IntPtr.Zero)
			{
				SADebugLog("Before load library " + dllName);

				string folder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
				// In a 64-bit process a sibling folder named like the assembly's folder plus "64",
				// such as bin64 next to bin, is used when it exists.
				if (IntPtr.Size == 8 && System.IO.Directory.Exists(folder + "64"))
					folder = folder + "64";

				string path = folder + System.IO.Path.DirectorySeparatorChar + dllName;
				if (!System.IO.File.Exists(path))
				{
					SADebugLog("Library " + path + " does not exist");
					// A missing file, a failed load and a missing export all return null rather
					// than throwing.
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

			// A missing export gives zero, which returns default(T) like the failures above.
			IntPtr proc = GetProcAddress(hModule, procName);

			SADebugLog("Function \"" + procName + "\" address is " + proc);
			if (proc == IntPtr.Zero)
			{
				return default(T);
			}

			// T must be a delegate type matching the export's signature; the conversion throws for
			// a type that is not a delegate.
			Delegate pDel = Marshal.GetDelegateForFunctionPointer(proc, typeof(T));
			return pDel as T;
		}

		static bool? log = null;

		public static void SADebugLog(string msg)
		{
			// The command line is scanned on the first call only; the result stays cached in log
			// for the process.
			if (log == null)
			{
				log = false;
				string[] args = Environment.GetCommandLineArgs();
				for (int i = 0; i < args.Length; i++)
					if (args[i].StartsWith("sa:traceloglevel:"))
					{
						log = true;
						break;
					}
			}

			if (log != false)
			{
				// Opens and appends the file on every message; a missing folder is created first.
				string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Sql Assistant\\10.0\\sytaFen.log";
				System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
				using (System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(path, true))
				{
					streamWriter.Write("C#: " + msg + "\n");
				}
			}
		}

		public static string BytesToHex(byte[] bytes)
		{
			byte b;
			char[] c = new char[bytes.Length * 2];
			for (int bx = 0, cx = 0; bx < bytes.Length; ++bx, ++cx)
			{
				b = ((byte)(bytes[bx] >> 4));
				// Each byte becomes two characters, high nibble first, with lowercase letters for
				// 10 to 15, so 0x3C gives "3c".
				c[cx] = (char)(b > 9 ? b + 0x37 + 0x20 : b + 0x30);

				b = ((byte)(bytes[bx] & 0x0F));
				c[++cx] = (char)(b > 9 ? b + 0x37 + 0x20 : b + 0x30);
			}
			return new string(c);
		}

		public static byte[] HexToBytes(string str)
		{
			// Empty or odd-length input gives an empty array. Letters above 'Z' are read as
			// lowercase and the others as uppercase, so "1F" and "1f" both give 0x1F.
			if (str.Length == 0 || str.Length % 2 != 0)
				return new byte[0];

			byte[] buffer = new byte[str.Length / 2];
			char c;
			for (int bx = 0, sx = 0; bx < buffer.Length; ++bx, ++sx)
			{
				// Convert first half of byte
				c = str[sx];
				buffer[bx] = (byte)((c > '9' ? (c > 'Z' ? (c - 'a' + 10) : (c - 'A' + 10)) : (c - '0')) << 4);

				// Convert second half of byte
				c = str[++sx];
				buffer[bx] |= (byte)(c > '9' ? (c > 'Z' ? (c - 'a' + 10) : (c - 'A' + 10)) : (c - '0'));
			}

			return buffer;
		}
	}
}
