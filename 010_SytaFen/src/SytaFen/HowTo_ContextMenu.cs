using System;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Globalization;
using System.Windows.Forms;
using System.Resources;
using System.Text;
using System.Reflection;
using EnvDTE;
using System.Runtime.InteropServices;


namespace SytaFen
{
    /// <summary>
    /// Strongly typed access to the bitmaps used as context-menu icons, read from the embedded
    /// resource set named in ResourceManager.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    public class Resources_Ssms
    {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources_Ssms()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // The manager is created on first use and then reused for every lookup.
                if (object.ReferenceEquals(resourceMan, null))
                {
                    // The base name must match the embedded resource name exactly. Otherwise every
                    // getter fails at the first lookup.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SytaFen.Resources.Ssms", typeof(Resources_Ssms).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// When left null, each lookup uses the current UI culture of the calling thread.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        /// Every image getter returns null if the named resource is absent. The cast only fails if
        /// the resource exists but is not a bitmap. Each call returns the object the resource
        /// manager gives back; no copy is kept here.
        /// </summary>
        public static System.Drawing.Bitmap CtxMenu
        {
            get
            {
                object obj = ResourceManager.GetObject("CtxMenu", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap CtxMenuSel
        {
            get
            {
                object obj = ResourceManager.GetObject("CtxMenuSel", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuCodegen
        {
            get
            {
                object obj = ResourceManager.GetObject("menuCodegen", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuDataDiff
        {
            get
            {
                object obj = ResourceManager.GetObject("menuDataDiff", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuDatagen
        {
            get
            {
                object obj = ResourceManager.GetObject("menuDatagen", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuDbLoad
        {
            get
            {
                object obj = ResourceManager.GetObject("menuDbLoad", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuDepend
        {
            get
            {
                object obj = ResourceManager.GetObject("menuDepend", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuDiagram
        {
            get
            {
                object obj = ResourceManager.GetObject("menuDiagram", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuDrop
        {
            get
            {
                object obj = ResourceManager.GetObject("menuDrop", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuExcel
        {
            get
            {
                object obj = ResourceManager.GetObject("menuExcel", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuExport
        {
            get
            {
                object obj = ResourceManager.GetObject("menuExport", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuExportTo
        {
            get
            {
                object obj = ResourceManager.GetObject("menuExportTo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuNew
        {
            get
            {
                object obj = ResourceManager.GetObject("menuNew", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuProc
        {
            get
            {
                object obj = ResourceManager.GetObject("menuProc", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuProcExport
        {
            get
            {
                object obj = ResourceManager.GetObject("menuProcExport", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuProfiler
        {
            get
            {
                object obj = ResourceManager.GetObject("menuProfiler", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuProperties
        {
            get
            {
                object obj = ResourceManager.GetObject("menuProperties", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuReference
        {
            get
            {
                object obj = ResourceManager.GetObject("menuReference", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuSchDiff
        {
            get
            {
                object obj = ResourceManager.GetObject("menuSchDiff", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuScriptDDL
        {
            get
            {
                object obj = ResourceManager.GetObject("menuScriptDDL", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuSCSBrowser
        {
            get
            {
                object obj = ResourceManager.GetObject("menuSCSBrowser", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuSCSCompDBtoRepo
        {
            get
            {
                object obj = ResourceManager.GetObject("menuSCSCompDBtoRepo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuSCSCompDBtoWS
        {
            get
            {
                object obj = ResourceManager.GetObject("menuSCSCompDBtoWS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuSCSDelete
        {
            get
            {
                object obj = ResourceManager.GetObject("menuSCSDelete", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuSCSGet
        {
            get
            {
                object obj = ResourceManager.GetObject("menuSCSGet", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuSCSHist
        {
            get
            {
                object obj = ResourceManager.GetObject("menuSCSHist", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuSCSOpen
        {
            get
            {
                object obj = ResourceManager.GetObject("menuSCSOpen", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuSCSSchedule
        {
            get
            {
                object obj = ResourceManager.GetObject("menuSCSSchedule", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuSCSShowDiff
        {
            get
            {
                object obj = ResourceManager.GetObject("menuSCSShowDiff", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuSCSUpdateDBfromRepo
        {
            get
            {
                object obj = ResourceManager.GetObject("menuSCSUpdateDBfromRepo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuSCSUpdateDBfromWS
        {
            get
            {
                object obj = ResourceManager.GetObject("menuSCSUpdateDBfromWS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuSCSUpdateRepoFromDB
        {
            get
            {
                object obj = ResourceManager.GetObject("menuSCSUpdateRepoFromDB", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuSCSUpdateWSfromDB
        {
            get
            {
                object obj = ResourceManager.GetObject("menuSCSUpdateWSfromDB", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuSearchCode
        {
            get
            {
                object obj = ResourceManager.GetObject("menuSearchCode", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuSearchData
        {
            get
            {
                object obj = ResourceManager.GetObject("menuSearchData", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuTable
        {
            get
            {
                object obj = ResourceManager.GetObject("menuTable", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuUnittest
        {
            get
            {
                object obj = ResourceManager.GetObject("menuUnittest", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }

    /// <summary>
    /// Raw kernel32 imports used to find or load the native helper library and resolve its exports.
    /// </summary>
    public static class WIN
    {
        [DllImport("kernel32")]
        public static extern int GetModuleHandle(
            string lpModuleName);

        /// <summary>
        /// nSize is the capacity of lpFilename in characters. The StringBuilder must already have
        /// at least that capacity.
        /// </summary>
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

        /// <summary>
        /// Resolves an export of a native library as a managed delegate. T must be a delegate type
        /// whose signature matches the export, because the result is cast with "as". Module handles
        /// are kept as 32-bit ints throughout this class.
        /// </summary>
        public static T LoadProcAddr<T>(string dllName, string procName) where T : class
        {
            int dllHandle = WIN.GetModuleHandle(dllName);
            // Reuse the library if the process already has it loaded. Otherwise load it from the
            // folder that holds this add-in's assembly, not from the normal DLL search path.
            if (dllHandle == 0)
                dllHandle = WIN.LoadLibrary(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + dllName);
            IntPtr addr = WIN.GetProcAddress(dllHandle, procName);
            // The delegate is rebuilt on every call; nothing is cached between calls.
            Delegate delFxn = Marshal.GetDelegateForFunctionPointer(
                                addr,
                                typeof(T));
            return delFxn as T;
        }
    }

    /// <summary>
    /// Thin entry points into the native helper library. Each call looks up its export again.
    /// </summary>
    public static class SA_DLL
    {
        private delegate void ExecOECommandProc(IntPtr cmdPtr);
        private delegate int LicenseTypeProc();
        // marshal the string as a Unicode LPWStr instead of ANSI
        private delegate void LogErrorWProc(
            [In][MarshalAs(UnmanagedType.LPWStr)] string logText,
            int msgBox);


        /// <summary>
        /// Any failure, whether a missing library, a missing export or an error inside the native
        /// call, is swallowed, so logging never throws into the caller.
        /// </summary>
        private static void LogErrorW(string logText, int msgBox)
        {
            try
            {
                LogErrorWProc isDelegate =
                    WIN.LoadProcAddr<LogErrorWProc>("SytaFenPrefs.dll", "LogErrorW");
                isDelegate(logText, msgBox);
            }
            catch { }
        }

        /// <summary>
        /// Builds a log entry that starts with "Context: " and the given context. For example, ctx
        /// "Connect" with an exception gives "Context: Connect\nMessage: " followed by the
        /// exception message, and a box is shown.
        /// </summary>
        public static void LogError(Exception e, string ctx, string msg)
        {
            // Only the "Connect" context shows a message box. Every other context is logged
            // without interrupting the user.
            int msgBox = (ctx == "Connect") ? 1 : 0; // suppress box if not connect

            string textString = "Context: " + ctx + "\n";
            if (e != null)
            {
                // In a silent log the full exception text, including the stack trace, is written.
                // When a box is shown, only the message the user sees is recorded.
                if (msgBox == 0) // log detailed info
                    textString += e.ToString();
                else // log what the user saw
                    textString += "Message: " + e.Message; 
                // The extra message is appended only when it adds something. An empty string or a
                // copy of the exception message would just repeat a line.
                if (msg != "" && msg != e.Message)
                    textString += "\n" + msg;
            }
            else
                textString += "Message: " + msg; 
            LogErrorW(textString, msgBox);
        }

        /// <summary>
        /// This overload always asks for a message box and writes the text without a context line.
        /// </summary>
        public static void LogError(string msg)
        {
            LogErrorW(msg, 1);
        }

        /// <summary>
        /// Unlike logging, this call does not catch errors. A missing library or export raises an
        /// exception to the caller.
        /// </summary>
        public static int LicenseType()
        {
            LicenseTypeProc isDelegate =
                WIN.LoadProcAddr<LicenseTypeProc>("SytaFenPrefs.dll", "LicenseType");
            return isDelegate();
        }

        /// <summary>
        /// Passes the pointer straight to the native export. The caller keeps ownership of the
        /// memory it points to and must keep it valid for the call.
        /// </summary>
        public static void ExecOECommand(IntPtr cmdPtr)
        {
            ExecOECommandProc isDelegate =
                WIN.LoadProcAddr<ExecOECommandProc>("SytaFenPrefs.dll", "ExecOECommand");
            isDelegate(cmdPtr);
            return;
        }
    }

    // used to send statements to a query window
    public class OECommand : IOECommand
    {
        /// <summary>
        /// These fields are filled by the caller before the command is handed on. None of them is
        /// checked here.
        /// </summary>
        public string Server;
        public string Database;
        public string Schema;
        public string dbObject;
        public string Column;
        public string Folder;
        public string ConnString;
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int SendMessage(int hWnd, int wMsg, int wParam, int lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int GetFocus();
        public string GetConnection()
        {
            return ConnString;
        }

        /// <summary>
        /// Levels run from the server down: 0 server, 1 database, 2 schema, 3 object, 4 column, 5
        /// folder. Any other level returns an empty string, never null. A level inside the range
        /// can still return null when that field was never set.
        /// </summary>
        public string GetObjName(int level)
        {
            switch (level)
            {
                case 0: return Server;
                case 1: return Database;
                case 2: return Schema;
                case 3: return dbObject;
                case 4: return Column;
                case 5: return Folder;
            }
            return string.Empty;
        }

        /// <summary>
        /// The command identifier is returned unchanged by GetCommand.
        /// </summary>
        public int cmdId;

        public int GetCommand()
        {
            return cmdId;
        }

        /// <summary>
        /// Opens a new SQL query window holding the given text. When exec is true, it also sends a
        /// command message to the focused window to run that text.
        /// </summary>
        public void ShowText(string text, bool exec)
        {
            try
            {
                Microsoft.SqlServer.Management.UI.VSIntegration.ServiceCache.ScriptFactory.CreateNewBlankScript(Microsoft.SqlServer.Management.UI.VSIntegration.Editors.ScriptType.Sql); // https://msdn.microsoft.com/en-us/library/microsoft.sqlserver.management.ui.vsintegration.editors.scripttype.aspx
                // This assumes the blank script created just above has become the active document.
                // Any step that changes the active document between the two calls would put the
                // text into a different window.
                Document targetDocument = Microsoft.SqlServer.Management.UI.VSIntegration.ServiceCache.ExtensibilityModel.Application.ActiveDocument;
                TextDocument txtDoc = (TextDocument)targetDocument.Object(null);
                // The text is inserted at the end of the new, empty buffer, so it forms the whole
                // script.
                txtDoc.EndPoint.CreateEditPoint().Insert(text);
                // Activate the new document before posting the message. The message goes to
                // whichever window has focus, so reversing these steps would send it to the wrong
                // window.
                targetDocument.Activate();
                if (exec)
                    SendMessage(GetFocus(), 0x111, 0xEDFA, 0);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed creating document.\n" + ex.ToString(), "SQL Assistant - Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Opens the file in its primary view. This method does not catch errors, so any failure
        /// goes back to the caller, unlike ShowText.
        /// </summary>
        public void ShowFile(string filename)
        {
            Microsoft.SqlServer.Management.UI.VSIntegration.ServiceCache.ExtensibilityModel.ItemOperations.OpenFile(filename, EnvDTE.Constants.vsViewKindPrimary);
        }
    }
}
