/*
 * Native and reflection helpers used across the add-in. WIN turns exports of native DLLs into
 * typed delegates, using a module already loaded or loading one from beside this assembly, and
 * also keeps an opt-in trace log and converts bytes to and from hex. SA_DLL wraps exports of
 * SytaFen.dll and SytaFenPrefs.dll, resolving each one again through LoadProcAddr on every call.
 * REF reads and writes members by name through reflection, caching the looked-up member in the
 * caller's ref variable. MenuAlignCalculator pads the text after a tab so it lines up at a given
 * pixel width.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;
using System.Drawing;

namespace SytaFen.Utils
{
	public static class WIN
	{
		// Gets the handle of the specified module within the context of the calling process.
		[System.Runtime.InteropServices.DllImport("kernel32.dll")]
		public static extern IntPtr GetModuleHandle(string lpModuleName);

		/// <summary>
		/// Fills lpFilename with the module's full path and returns its length, or 0 on failure;
		/// AsmQualifiedName relies on that 0.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		[SuppressUnmanagedCodeSecurity]
		public static extern uint GetModuleFileName([In] IntPtr hModule, [Out] StringBuilder lpFilename, [In][MarshalAs(UnmanagedType.U4)] int nSize);


		// Prototype for the PostMessage function.
		[System.Runtime.InteropServices.DllImport("user32.dll")]
		public static extern int PostMessage(IntPtr hWnd, uint Msg, UIntPtr wParam, IntPtr lParam);

		// Prototype for the LoadLibrary function.
		[DllImport("kernel32.dll")]
		public static extern IntPtr LoadLibrary(string dllName);

		// Prototype for the GetProcAddress function.
		[DllImport("kernel32.dll")]
		public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

		[DllImport("user32.dll")]
		public static extern IntPtr GetFocus();


		/// <summary>
		/// T must be a delegate type whose signature matches the export. Returns null when the
		/// library cannot be found or loaded, or the export is absent.
		/// </summary>
		public static T LoadProcAddr<T>(string dllName, string procName) where T : class
		{	
			SADebugLog("Before call function " + procName);

			// A module already in the process is used as it is, so the search on disk below runs
			// only for a library not yet loaded.
			IntPtr hModule = WIN.GetModuleHandle(dllName);
			if (hModule == IntPtr.Zero)
			{
				SADebugLog("Before load library " + dllName);
				string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				// In a 64-bit process, a sibling folder named after the assembly folder plus "64"
				// is used whenever that folder exists: with the assembly in dir, only dir64\name
				// is tried, with no fallback to dir.
				if (IntPtr.Size == 8)
				{//64-bit ptr size
					if (Directory.Exists(path + "64"))
						path = path + "64";
				}
				path = path + Path.DirectorySeparatorChar + dllName;
				if (!File.Exists(path))
				{
					SADebugLog("Library " + path + " does not exist");

					return null;
				}	
				hModule = WIN.LoadLibrary(path);
				if (hModule == IntPtr.Zero)
				{
					SADebugLog("Failed load library " + path);

					return null;
				}

				SADebugLog("After load library " + dllName);
			}

			IntPtr functionAddress = WIN.GetProcAddress(hModule, procName);

			SADebugLog("Function \"" + procName + "\" address is " + functionAddress.ToString()); 
			// A missing export gives a zero address, and null is returned as for a missing library.
			if (functionAddress == IntPtr.Zero)
			{
				return null;
			}
			
			// The marshaller builds a delegate of typeof(T) over the raw address; the as cast only
			// converts the Delegate to T.
			Delegate fun = Marshal.GetDelegateForFunctionPointer(functionAddress, typeof(T));
			return fun as T;
		}


		/// <summary>
		/// Three states: null until the first SADebugLog call, then true or false for the rest of
		/// the process.
		/// </summary>
		private static bool? log = null;

		/// <summary>
		/// Writes only when the process was started with an argument beginning "sa:traceloglevel:".
		/// The arguments are scanned once and the result is kept. A missing log folder is created.
		/// </summary>
		public static void SADebugLog(string msg)
		{
			if (log == null)
			{
				log = false;
				string[] s = System.Environment.GetCommandLineArgs();
				foreach (string v in s)
				{
					if (v.StartsWith("sa:traceloglevel:"))
					{
						log = true;
						break;
					}
				}
			}

			if (log.GetValueOrDefault(false))
			{
				// Each message is appended under roaming application data with a "C#: " prefix and
				// a bare newline, and the file is opened and closed on every call.
				string sLogPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\Sql Assistant\10.0\sytaFen.log";
				Directory.CreateDirectory(Path.GetDirectoryName(sLogPath));
				using (StreamWriter sw = new StreamWriter(sLogPath, true))
				{
					sw.Write("C#: " + msg + "\n");
				}
			}
		}

		/// <summary>
		/// Each byte becomes two lowercase digits, high nibble first: values 0-9 map to 48-57 and
		/// 10-15 to 97-102. For 0x3F, 3 gives '3' and 15 gives 15+55+32=102, 'f', so the result is
		/// "3f".
		/// </summary>
		public static string BytesToHex(byte[] bytes)
		{
			char[] arr = new char[bytes.Length * 2];
			byte bt;

			// j advances twice per byte, once in the loop header and once through ++j, so it
			// indexes the output at 2*i and 2*i+1.
			for (int i = 0, j = 0; i < bytes.Length; i++, j++)
			{
				bt = (byte)(bytes[i] >> 4);
				arr[j] = (char)(bt > 9 ? bt + (65 - 10) + 32 : bt + 48);//to lower case

				bt = (byte)(bytes[i] & 0xf);
				arr[++j] = (char)(bt > 9 ? bt + (65 - 10) + 32 : bt + 48);//to lower case
			}
			return new string(arr);
		}

		public static byte[] HexToBytes(string str)
		{
			// An empty or odd-length string yields an empty array rather than an error.
			if (str.Length == 0 || (str.Length % 2) != 0)
				return new byte[0];

			byte[] arr = new byte[str.Length / 2];
			char c;

			for (int i = 0, j = 0; i < arr.Length; i++, j++)
			{
				c = str[j];
				// Characters above '9' count as letters, uppercase up to 'Z' and lowercase beyond
				// it, so both cases decode. For "3F", '3' gives 3<<4=0x30 and 'F' gives 15, which
				// combine to 0x3F.
				arr[i] = (byte)((c > '9' ? (c > 'Z' ? c - 'a' + 10 : c - 'A' + 10) : c - '0') << 4);
				c = str[++j];
				arr[i] |= (byte)(c > '9' ? (c > 'Z' ? c - 'a' + 10 : c - 'A' + 10) : c - '0');
			}
			return arr;
		}
	}

	/// <summary>
	/// PrefsShow and CbtHookInit come from SytaFen.dll and the rest from SytaFenPrefs.dll; nothing
	/// is cached between calls.
	/// </summary>
	public static class SA_DLL
	{
		//----------------------------------------------------------------- 
		//External procedures

		// The delegates
		delegate void CbtHookInitProc();
		/// <summary>
		/// These delegate signatures must match the native exports exactly, because
		/// GetDelegateForFunctionPointer marshals arguments by them alone.
		/// </summary>
		delegate int DocumentManagerEntryProc(IntPtr iCmd, IntPtr lPar);
		/// <summary>
		/// The log text is marshalled as a UTF-16 wide string.
		/// </summary>
		delegate void LogErrorWProc([In][MarshalAs(UnmanagedType.LPWStr)] string logText, int msgBox);
		delegate void PrefsShowProc(byte about);
		delegate int SetConnCallbackProc(IntPtr gc, IntPtr gc2, int offs, int len);
		delegate void WPFFrameEventProc(IntPtr saview, int event_code);


		public static int DocumentManagerEntry(IntPtr iCmd, IntPtr lPar)
		{
			DocumentManagerEntryProc fun = WIN.LoadProcAddr<DocumentManagerEntryProc>("SytaFenPrefs.dll", "DocumentManagerEntry");
			return fun(iCmd, lPar);
		}

		public static void LogErrorW(string logText, int msgBox)
		{
			// Any failure, from a missing library or export to an exception from the call, is
			// swallowed, so logging never throws into the caller.
			try
			{
				LogErrorWProc fun = WIN.LoadProcAddr<LogErrorWProc>("SytaFenPrefs.dll", "LogErrorW");
				fun(logText, msgBox);
			}
			catch
			{
			}
		}

		public static void LogError(Exception e, string ctx, string msg)
		{
			// Only the context "Connect" selects msgBox 1 and a short text carrying just the
			// exception message; every other context passes 0 with the full e.ToString(). For ctx
			// "Connect", a message "timeout" and msg "", the text is "Context: Connect\nMessage:
			// timeout".
			int msgBox = ctx == "Connect" ? 1 : 0;
			string str = "Context: " + ctx + "\n";
			if (e != null)
			{
				if (msgBox == 0)
					str += e.ToString();
				else
					str = str + "Message: " + e.Message;

				// The extra msg is appended only when it is non-empty and differs from the
				// exception message.
				if (msg != "" && msg != e.Message)
					str = str + "\n" + msg;
			}
			else
				str = str + "Message: " + msg;

			SA_DLL.LogErrorW(str, msgBox);
		}

		/// <summary>
		/// This overload and LogBalloon pass the fixed msgBox values 1 and 2, with the text
		/// unchanged.
		/// </summary>
		public static void LogError(string msg)
		{
			SA_DLL.LogErrorW(msg, 1);
		}

		public static void LogBalloon(string msg)
		{
			SA_DLL.LogErrorW(msg, 2);
		}

		public static void PrefsShow(byte about)
		{
			PrefsShowProc fun = WIN.LoadProcAddr<PrefsShowProc>("SytaFen.dll", "PrefsShow");
			fun(about);
		}

		public static void WPFFrameEvent(IntPtr saview, int event_code)
		{
			WPFFrameEventProc fun = WIN.LoadProcAddr<WPFFrameEventProc>("SytaFenPrefs.dll", "WPFFrameEvent");
			fun(saview, event_code);
		}

		public static int SetConnCallback(IntPtr gc, IntPtr gc2, int offs, int len)
		{
			SetConnCallbackProc fun = WIN.LoadProcAddr<SetConnCallbackProc>("SytaFenPrefs.dll", "SetConnCallback");
			return fun(gc, gc2, offs, len);
		}

		public static void CbtHookInit()
		{
			CbtHookInitProc fun = WIN.LoadProcAddr<CbtHookInitProc>("SytaFen.dll", "CbtHookInit");
			fun();
		}

		private delegate void ExecOECommandProc(IntPtr cmdPtr);
		public static void ExecOECommand(IntPtr cmdPtr)
		{
			ExecOECommandProc fun = WIN.LoadProcAddr<ExecOECommandProc>("SytaFenPrefs.dll", "ExecOECommand");
			fun(cmdPtr);
		}
	}

	/// <summary>
	/// Most helpers take a ref member-info that is looked up on first use and reused afterwards.
	/// </summary>
	public static class REF
	{
		/// <summary>
		/// Shared static argument and type buffers: a caller filling them shares them with every
		/// other caller, so their contents hold only until the next fill.
		/// </summary>
		public static object[] args1 = new object[1];
		public static object[] args2 = new object[2];

		public static Type[] types1 = new Type[1];
		public static Type[] types2 = new Type[2];

		/// <summary>
		/// Matches public and non-public, instance and static members, comparing names
		/// case-insensitively.
		/// </summary>
		public static BindingFlags bfAll = BindingFlags.IgnoreCase | BindingFlags.Instance |
			BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

		/// <summary>
		/// When prop is already set, the lookup and the obj null check are skipped and the cached
		/// property is read from obj, so the cache must come from obj's type. A null obj or unknown
		/// name on first use gives null and leaves prop null, so a later call tries again.
		/// </summary>
		public static object GetProp(object obj, string propName, ref PropertyInfo prop, object[] pars)
		{
			if (prop == null)
			{
				if (obj == null)
					return null;

				prop = obj.GetType().GetProperty(propName, bfAll);
				if (prop == null)
					return null;
			}
			return prop.GetValue(obj, pars);
		}
		//----------------------------------------------------------------- 
		public static object GetProp(object obj, string propName, ref PropertyInfo prop, object[] pars, Type[] parTypes)
		{
			if (prop == null)
			{
				if (obj == null)
					return null;

				// This GetProperty overload picks by parameter types but searches only public
				// properties by exact-case name, unlike bfAll.
				prop = obj.GetType().GetProperty(propName, parTypes);
				if (prop == null)
					return null;
			}
			return prop.GetValue(obj, pars);
		}
		//----------------------------------------------------------------- 
		public static object GetProp(object obj, string propName, ref PropertyInfo prop)
		{
			return GetProp(obj, propName, ref prop, null);
		}
		//----------------------------------------------------------------- 
		public static object GetProp(object obj, string propName)
		{
			PropertyInfo prop = null;
			return GetProp(obj, propName, ref prop, null);
		}
		//----------------------------------------------------------------- 
		public static object GetProp(string className, object obj, string propName, ref PropertyInfo prop)
		{
			if (prop == null)
			{
				Type type = GetType(className, obj);
				if (type == null)
					return null;

				prop = type.GetProperty(propName, bfAll);
				if (prop == null)
					return null;
			}
			// Both arguments are null, so only a static, non-indexed property can be read here.
			return prop.GetValue(null, null);
		}
		//----------------------------------------------------------------- 
		public static void SetProp(object obj, string propName, ref PropertyInfo prop, object objVal)
		{
			if (prop == null)
			{
				if (obj == null)
					return;

				prop = obj.GetType().GetProperty(propName, bfAll);
				if (prop == null)
					return;
			}
			// SetProp does nothing when obj is null or the property is not found; SetField below
			// reports the same cases by returning false.
			prop.SetValue(obj, objVal, null);
		}
		//----------------------------------------------------------------- 
		public static object GetField(object obj, string fieldName, ref FieldInfo field)
		{
			if (field == null)
			{
				if (obj == null)
					return null;

				field = obj.GetType().GetField(fieldName, bfAll);
				if (field == null)
					return null;
			}
			return field.GetValue(obj);
		}
		//----------------------------------------------------------------- 
		public static object GetField(object obj, string fieldName)
		{
			FieldInfo field = null;
			return GetField(obj, fieldName, ref field);
		}
		//----------------------------------------------------------------- 
		public static bool SetField(object obj, string fieldName, object value, ref FieldInfo field)
		{
			if (field == null)
			{
				if (obj == null)
					return false;

				field = obj.GetType().GetField(fieldName, bfAll);
				if (field == null)
					return false;
			}
			field.SetValue(obj, value);
			return true;
		}
		//----------------------------------------------------------------- 
		public static bool SetField(object obj, string fieldName, object value)
		{
			FieldInfo field = null;
			return SetField(obj, fieldName, value, ref field);
		}
		//----------------------------------------------------------------- 
		public static object GetField(Type type, string fieldName, object obj)
		{
			if (type == null)
				return null;

			// Not cached: the field is looked up on every call, and obj may be null to read a
			// static field.
			FieldInfo field = type.GetField(fieldName, bfAll);
			if (field == null)
				return null;

			return field.GetValue(obj);
		}
		//----------------------------------------------------------------- 
		public static FieldInfo FindField(object obj, string fieldType)
		{
			if (obj == null)
				return null;

			FieldInfo[] fields = obj.GetType().GetFields(bfAll);
			foreach (FieldInfo field in fields)
			{
				// Matches the exact full type name and returns the first such field in GetFields
				// order, or null when none matches.
				if (field.FieldType.FullName == fieldType)
					return field;
			}
			return null;
		}
		//----------------------------------------------------------------- 
		public static object CallMethod(object obj, string methodName, ref MethodInfo method, object[] pars, Type[] parTypes)
		{
			if (method == null)
			{
				if (obj == null)
					return null;

				// Passing parTypes picks one overload; the overload below looks up by name alone,
				// where an overloaded name makes GetMethod throw AmbiguousMatchException.
				method = obj.GetType().GetMethod(methodName, bfAll, null, parTypes, null);
				if (method == null)
					return null;
			}
			return method.Invoke(obj, pars);
		}
		//----------------------------------------------------------------- 
		public static object CallMethod(object obj, string methodName, ref MethodInfo method, object[] pars)
		{
			if (method == null)
			{
				if (obj == null)
					return null;

				method = obj.GetType().GetMethod(methodName, bfAll);
				if (method == null)
					return null;
			}
			return method.Invoke(obj, pars);
		}
		//----------------------------------------------------------------- 
		public static object CallMethod(object obj, string methodName, object[] pars)
		{
			MethodInfo method = null;
			return CallMethod(obj, methodName, ref method, pars);
		}
		//----------------------------------------------------------------- 
		public static object CallCtor(object obj, string className, ref ConstructorInfo constr, object[] pars, Type[] parTypes)
		{
			if (constr == null)
			{
				Type type = GetType(className, obj);
				if (type == null)
					return null;

				// GetConstructor given only types looks among public instance constructors.
				constr = type.GetConstructor(parTypes);
				if (constr == null)
					return null;
			}
			return constr.Invoke(pars);
		}
		//----------------------------------------------------------------- 
		public static Type GetType(string className, object obj)
		{
			// With obj, the class name is qualified with obj's assembly so a type in that assembly
			// is found by name; Type.GetType returns null rather than throwing when nothing
			// matches.
			if (obj != null)
				return Type.GetType(className + "," + obj.GetType().Assembly.FullName);
			else
				return Type.GetType(className);
		}
		//----------------------------------------------------------------- 
		public static string AsmQualifiedName(string asmName)
		{
			try
			{
				// Only a module already loaded in the process can be named; its path is read into
				// a 260-character buffer, the assembly name is read from that file, and any
				// failure on the way ends in an empty string.
				IntPtr hModule = WIN.GetModuleHandle(asmName);
				if (hModule == IntPtr.Zero)
					return "";

				StringBuilder sb = new StringBuilder(260);
				if (WIN.GetModuleFileName(hModule, sb, sb.Capacity) == 0)
					return "";

				AssemblyName aname = AssemblyName.GetAssemblyName(sb.ToString());

				if (aname != null)
					return aname.FullName;
			}
			catch
			{
			}
			return "";
		}
		//----------------------------------------------------------------- 
	}

	public class MenuAlignCalculator
	{
		/// <summary>
		/// Returns the text unchanged when it has no tab; otherwise the tab is replaced by as many
		/// spaces as fill out MenuWidth, at least one.
		/// </summary>
		public static string AlignSingleMenu(string FontName, float FontSize, int MenuWidth, string MenuText, bool AlignRight)
		{
			int tabIdx = MenuText.IndexOf('\t');
			if (tabIdx == -1) return MenuText;

			// Prepare the graphics object
			Graphics g = Graphics.FromHwnd(IntPtr.Zero);
			Font font = new Font(FontName, FontSize);

			// Prepare needed strings and variables
			string BeforeTab = MenuText.Substring(0, tabIdx);
			string AfterTab = MenuText.Substring(tabIdx + 1);

			// This tab-free copy is used only for the AlignRight measurement.
			MenuText = MenuText.Replace('\t', ' ');

			// Get the needed number of spaces
			System.Drawing.Size size = TextRenderer.MeasureText(g, "  ", font);

			// Two spaces minus one space gives the width of a single space, with the padding
			// MeasureText adds around any text cancelled out.
			int SpaceSize = size.Width - TextRenderer.MeasureText(g, " ", font).Width;

			double AvailablePixles = (double)MenuWidth;

			// With AlignRight the whole text's width is taken off, so the text after the tab ends
			// near MenuWidth; otherwise only the part before the tab is, so the text after it
			// starts near MenuWidth. For MenuWidth 200, an 80-pixel BeforeTab and 4-pixel spaces,
			// 120/4 gives 30 spaces.
			if (AlignRight)
				AvailablePixles -= TextRenderer.MeasureText(g, MenuText, font).Width;
			else
				AvailablePixles -= TextRenderer.MeasureText(g, BeforeTab, font).Width;

			// Math.Round rounds halves to even, and any result below 1, including a negative one
			// from text wider than MenuWidth, becomes 1.
			int AddedSpaces = (int)Math.Round(AvailablePixles / (double)SpaceSize);
			AddedSpaces = AddedSpaces < 1 ? 1 : AddedSpaces;

			// Insert the needed number of spaces intot he string.
			font.Dispose();
			g.Dispose();

			return BeforeTab + new string(' ', AddedSpaces) + AfterTab;

		}
	}
}
