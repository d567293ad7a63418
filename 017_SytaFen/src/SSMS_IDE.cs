/*
 * Connects the add-in to SQL Server Management Studio by reflection over its private types. Init
 * runs once with the host's DTE object and picks assembly names from the DTE version string. It
 * then resolves the ServiceCache and ScriptType types, loads a version-specific Object Explorer
 * add-in, and builds the document wrapper and a CBT hook. The remaining static members rely on
 * those resolved types. The script factory creates and finds query editors. ResultGridContainers
 * walks an editor's private fields down to its result grids and watches their panels, FocusedGrid
 * picks one grid, and ExecuteGridCommand maps a command name suffix to an action on that grid.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlTypes;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows.Forms;

using Microsoft.Win32;

using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell;

using SytaFen.Utils;

namespace SytaFen
{
    public class SSMS_IDE
    {
        /// <summary>
        /// Only the first call with a non-null DTE takes effect; later calls return at once, so the
        /// resolved types are never replaced.
        /// </summary>
        public static void Init(EnvDTE.DTE application)
        {
            if (dte != null || application == null)
                return;

            dte = application;

            string SSMSVersion = dte.Version;

            string AssemEditor, AssemInterfaces;

            #region determine names of assemblies

            // Example: "2014.100" does not end in ".0", is longer than four characters and starts
            // with "201", so it uses SqlPackageBase and SqlWorkbench.Interfaces.
            if (SSMSVersion.EndsWith(".0"))  // 2008, 2005, 2012, 2014
            {
                AssemEditor = "SqlPackageBase";
                AssemInterfaces = "SqlWorkbench.Interfaces";
            }
            else
            {
                if (SSMSVersion.Length <= 4)  // 2016, 7.0
                {
                    AssemEditor = "Microsoft.SqlServer.SqlTools.VSIntegration.VS";
                    AssemInterfaces = AssemEditor;
                }
                else if (SSMSVersion.Substring(0, 3).Equals("201"))  // 2014.100 (91? 001), 2012.11000
                {
                    AssemEditor = "SqlPackageBase";
                    AssemInterfaces = "SqlWorkbench.Interfaces";
                }
                else  // 2016 or 2017
                {
                    AssemEditor = "Microsoft.SqlServer.SqlTools.VSIntegration";
                    AssemInterfaces = AssemEditor;
                }
            }
            #endregion

            #region determine existence of assemblies and classes

            // Assembly-qualified lookup; Type.GetType returns null rather than throwing when the
            // type cannot be found, which the checks below rely on.
            ServiceCacheClass = Type.GetType("Microsoft.SqlServer.Management.UI.VSIntegration.ServiceCache," + AssemEditor);

            // The retry uses the Express assembly for both names, so EditorsScriptType is also
            // looked up there.
            if (ServiceCacheClass == null)  // SSMS 2008 R2, try to find express menu extension
            {
                AssemEditor = "Microsoft.SqlServer.Express.VSIntegration";
                AssemInterfaces = AssemEditor;
                ServiceCacheClass = Type.GetType("Microsoft.SqlServer.Management.UI.VSIntegration.ServiceCache," + AssemEditor);
            }

            // A missing type is only logged and Init carries on; CurrentEditor then returns null.
            if (ServiceCacheClass == null)
                SA_DLL.LogError("ServiceCache class not found in " + AssemEditor);

            EditorsScriptType = Type.GetType("Microsoft.SqlServer.Management.UI.VSIntegration.Editors.ScriptType," + AssemInterfaces);

            if (EditorsScriptType == null)
                SA_DLL.LogError("ScriptType type not found in " + AssemInterfaces);
            #endregion

            #region instantiate a version-specific Object Explorer add-in object
            int vh;
            // vh is the first four characters read as a number: "2014.100" gives 2014, while
            // "12.0" fails to parse, so no add-in is loaded.
            if (SSMSVersion.Length >= 4 && int.TryParse(SSMSVersion.Substring(0, 4), out vh) && vh > 2000)
            {
                string vString = null;

                // Thresholds are checked from the highest down, so each vh takes the first branch
                // it reaches; for example "2016" gives vh 2016 and loads SytaFen.Ssms2017.
                if (vh >= 2018)
                {
                    vString = "SytaFen.Ssms2019";
                }
                else if (vh >= 2016)
                {
                    vString = "SytaFen.Ssms2017";
                }
                else if (vh >= 2015)
                {
                    // The running process's main module version decides. If the minor part is at
                    // most 130 and the build part is below 13000, a warning is logged and vString
                    // stays null, so no add-in loads.
                    System.Diagnostics.FileVersionInfo fvi = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileVersionInfo;

                    if (fvi.FileMinorPart <= 130 && fvi.ProductBuildPart < 13000)
                        SA_DLL.LogErrorW("The Preview version of SQL Server Management Studio 2016 is outdated and not supported. Please upgrade your SQL Server Management Studio 2016 to a more recent version. The upgrade is free.", 1);
                    else
                        vString = "SytaFen.Ssms2016";
                }
                else if (vh >= 2014)
                {
                    vString = "SytaFen.Ssms2014";
                }
                else if (vh >= 2011)
                {
                    vString = "SytaFen.Ssms2012";
                }
                else if (vh >= 2009)
                {
                    vString = "SytaFen.Ssms2008R2";
                }
                else if (vh >= 2007)
                {
                    vString = "SytaFen.Ssms2008";
                }
                else  // 2005; Object Explorer has 3 different menu mechanisms
                {
                    // The presence of the Express ServiceCache type selects the Express variant;
                    // otherwise a GetMenuItems return type of ToolStripItem[] separates Std from
                    // Ent.
                    var tm = Type.GetType("Microsoft.SqlServer.Management.UI.VSIntegration.ServiceCache,Microsoft.SqlServer.Express.VSIntegration");

                    if (tm == null)  // Enterprise contextual menu on objects
                    {
                        vString = "SytaFen.Ssms2005Ent";

                        tm = Type.GetType("Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer.IWinformsMenuHandler,SqlWorkbench.Interfaces");
                        if (tm != null)
                        {
                            MethodInfo Meth = tm.GetMethod("GetMenuItems");
                            if (Meth != null && Meth.ReturnType.Name.Equals("ToolStripItem[]"))  // Standard menu on the toolbar button
                                vString = "SytaFen.Ssms2005Std";
                        }
                    }
                    else  // SQL Express menu extension
                    {
                        vString = "SytaFen.Ssms2005";
                    }
                }

                if (vString != null)
                {
                    try
                    {
                        // Loads by simple assembly name and creates SytaFen.SsmsOE with
                        // Activator.CreateInstance, which needs a public parameterless
                        // constructor; any exception is logged and Init continues.
                        Assembly verAssembly = Assembly.Load(vString);
                        if (verAssembly != null)
                        {
                            Type txAddIn = verAssembly.GetType("SytaFen.SsmsOE");
                            if (txAddIn != null)
                                Activator.CreateInstance(txAddIn);
                        }
                    }
                    catch (Exception ex)
                    {
                        SA_DLL.LogError(ex, "Loading of Object Explorer add-in " + vString + " failed.", "");
                    }
                }
            }
            #endregion

            // Runs for every version, even when no add-in was loaded.
            Documents = new saDocuments(dte);

            try
            {
                // Hook setup failures are swallowed so they cannot abort Init.
                SA_DLL.CbtHookInit();
            }
            catch {};
        }

        private static System.Type ServiceCacheClass = null;
        /// <summary>
        /// Parameter type used to pick the CreateNewBlankScript overload in NewEditor.
        /// </summary>
        internal static System.Type EditorsScriptType = null;
        private static MethodInfo   _GetCurrentlyActiveFrameDocView = null;

        public static event EventHandler ActiveDocumentChanged;
        public static event EventHandler DocumentResultsChanged;

        private static FieldInfo _m_sqlResultsControl = null;
        private static FieldInfo _m_gridResultsPage = null;
        private static FieldInfo _m_gridContainers = null;

        private static MethodInfo _CreateNewBlankScript = null;

        private static object ScriptFactoryObj = null;
        /// <summary>
        /// Requires ServiceCacheClass from Init; the static ScriptFactory property is read once and
        /// kept in ScriptFactoryObj.
        /// </summary>
        public static object ScriptFactory
        {
            get
            {
                if (ScriptFactoryObj == null)
                {
                    ScriptFactoryObj = ServiceCacheClass.GetProperty("ScriptFactory").GetValue(null, null);
                }
                return ScriptFactoryObj;
            }
        }

        /// <summary>
        /// On the first call, reading ScriptFactory fills ScriptFactoryObj, which the Invoke below
        /// uses directly; on later calls both are already cached.
        /// </summary>
        public static object NewEditor()
        {
            if (_CreateNewBlankScript == null)
            {
                _CreateNewBlankScript = ScriptFactory.GetType().GetMethod("CreateNewBlankScript", new System.Type[] { EditorsScriptType });
            }

            return _CreateNewBlankScript.Invoke(ScriptFactoryObj, new object[] {0 /*ScriptType.Query*/});
        }

        /// <summary>
        /// Passes the VSMonitorSelection service, false and null to the factory's
        /// GetCurrentlyActiveFrameDocView and returns its result, or null when ServiceCacheClass
        /// was not resolved.
        /// </summary>
        public static Object CurrentEditor()
        {
            if (ServiceCacheClass == null)
                return null;

            Object VSMon = ServiceCacheClass.GetProperty("VSMonitorSelection").GetValue(null, null);

            return REF.CallMethod(ScriptFactory, "GetCurrentlyActiveFrameDocView", ref _GetCurrentlyActiveFrameDocView, new object[] { VSMon, false, null });
        }

        /// <summary>
        /// Walks the private fields editor → m_sqlResultsControl → m_gridResultsPage →
        /// m_gridContainers, returning null at the first missing link.
        /// </summary>
        public static CollectionBase ResultGridContainers(Object sqlScriptEditorControl)
        {
            if (sqlScriptEditorControl == null)
                return null;

            object oResultsControl = REF.GetField(sqlScriptEditorControl, "m_sqlResultsControl", ref _m_sqlResultsControl);

            if (oResultsControl == null)
                return null;

            Control ctlResultsPage = (Control)REF.GetField(oResultsControl, "m_gridResultsPage", ref _m_gridResultsPage);

            if (ctlResultsPage == null)
                return null;

            // Any failure while hooking the panels is ignored, so the containers are still
            // returned.
            try
            {
                // Messages viewer panel
                Panel panel = (Panel)REF.GetField(ctlResultsPage, "firstGridPanel", ref _firstGridPanel);

                // This runs on every call, so removing before adding keeps one subscription per
                // panel; the shared static delegate makes the removal match.
                panel.ControlAdded -= ResPageChanged;
                panel.ControlAdded += ResPageChanged;

                // Grid viewer panel
                Panel mainPanel = (Panel)panel.Controls[0];

                mainPanel.ControlAdded -= ResPageChanged;
                mainPanel.ControlAdded += ResPageChanged;
            }
            catch { }

                return (CollectionBase)REF.GetField(ctlResultsPage, "m_gridContainers", ref _m_gridContainers);
        }

        /// <summary>
        /// Held in a static field so every subscription and removal uses one delegate instance.
        /// </summary>
        private static ControlEventHandler ResPageChanged = new ControlEventHandler(ResultsPageChanged);

        private static void ResultsPageChanged(object sender, ControlEventArgs e)
        {
            OnDocumentResultsChanged();
        }

        private static FieldInfo _firstGridPanel = null;

        /// <summary>
        /// Returns the focused control when its type name ends in GridResultsGrid. Otherwise it
        /// searches the active editor's containers for a focused grid, falls back to the first
        /// non-null m_grid, and returns null when there are no containers.
        /// </summary>
        public static Control FocusedGrid
        {
            get
            {
                Control focCtl = Control.FromHandle(WIN.GetFocus());

                if (focCtl == null || !focCtl.GetType().Name.EndsWith("GridResultsGrid"))
                {
                    CollectionBase gridscol = ResultGridContainers(CurrentEditor());

                    if (gridscol == null)
                        return null;

                    focCtl = null;
                    foreach (Object o in gridscol)
                    {
                        Control ctl = (Control)REF.GetField(o, "m_grid");

                        if (ctl != null && ctl.Focused)
                            return ctl;

                        if (focCtl == null)
                            focCtl = ctl;
                    }
                }

                return focCtl;
            }
        }

        public static EnvDTE.DTE dte;
        public static saDocuments Documents;

        /// <summary>
        /// Every command needs a grid, so nothing happens when FocusedGrid is null; names are
        /// matched by suffix, and an unknown suffix returns in the last else.
        /// </summary>
        public static void ExecuteGridCommand(string cmdName)
        {
            Control grid = FocusedGrid;
            if (grid == null)
                return;

            if (cmdName.EndsWith("GridColumns"))
            {
                EnvDTE80.Windows2 win2 = dte.Windows as EnvDTE80.Windows2;
                if (win2 != null)
                {
                    object tobj = null;
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    try
                    {
                        // Creates the tool window for SytaFen.GridColumnsPane from this assembly's
                        // file, shows it, links it to the main window and docks it; failures are
                        // logged.
                        EnvDTE.Window wnd = win2.CreateToolWindow2(null, assembly.Location, "SytaFen.GridColumnsPane", "Grid Columns", "{A7CDE33B-671D-449D-91E6-887101909AAD}", ref tobj);
                        wnd.Visible = true;
                        dte.MainWindow.LinkedWindows.Add(wnd);
                        wnd.IsFloating = false;
                    }
                    catch (Exception e1)
                    {
                        SA_DLL.LogError(e1, "Create Columns Tool", e1.Message);
                    }
                }
            }
            else if (cmdName.EndsWith("GridCopyColumns"))
            {
                // GetIUnknownForObject adds a COM reference, which Release drops after
                // ExecOECommand returns.
                IntPtr pUnk = Marshal.GetIUnknownForObject(new SytaFen.GridColumns());
                SA_DLL.ExecOECommand(pUnk);
                Marshal.Release(pUnk);
            }
            else if (cmdName.EndsWith("GridFind"))
            {
                // The dialog shows itself in its constructor, so no reference is kept.
                new FindInGridDlg(grid);
            }
            else
            {
                GridDataCommandID id;

                if (cmdName.EndsWith("GridCopyAll"))
                    id = GridDataCommandID.CopyAll;
                else if (cmdName.EndsWith("GridCopyRows"))
                    id = GridDataCommandID.CopySelectedRows;
                else if (cmdName.EndsWith("GridCopyCells"))
                    id = GridDataCommandID.CopySelection;
                else if (cmdName.EndsWith("GridDataPivot"))
                    id = GridDataCommandID.DataPivot;
                else if (cmdName.EndsWith("GridOpenExcel"))
                    id = GridDataCommandID.OpenInExcel;
                else if (cmdName.EndsWith("GridScriptData"))
                    id = GridDataCommandID.ScriptData;
                else
                    return;

                IntPtr pUnk = Marshal.GetIUnknownForObject(new GridDataCommand(grid, id));
                SA_DLL.ExecOECommand(pUnk);
                Marshal.Release(pUnk);
            }
        }

        /// <summary>
        /// Raised with a null sender and empty arguments; it does nothing when there are no
        /// subscribers.
        /// </summary>
        public static void OnActiveDocumentChanged()
        {
            if (ActiveDocumentChanged != null)
                ActiveDocumentChanged(null, EventArgs.Empty);
        }

        public static void OnDocumentResultsChanged()
        {
            if (DocumentResultsChanged != null)
                DocumentResultsChanged(null, EventArgs.Empty);
        }
    }
}
