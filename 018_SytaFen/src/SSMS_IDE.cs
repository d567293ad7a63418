/*
 * Static bridge between the add-in and the SQL Server Management Studio host, reached through its
 * EnvDTE automation object. Init must run first: it stores the DTE, works out the host version,
 * locates the host's internal ServiceCache and ScriptType types by reflection, loads a
 * version-specific Object Explorer add-in assembly, creates the document wrapper and installs a
 * CBT hook. ScriptFactory, NewEditor and CurrentEditor call into the host's script factory through
 * those types. ResultGridContainers and FocusedGrid dig through private fields of the active
 * editor to find result grids, and ExecuteGridCommand dispatches named grid commands against the
 * grid found. Several reflection lookups are kept in static fields so they are resolved once.
 */
using EnvDTE;
using EnvDTE80;
using System;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SytaFen.Utils;

namespace SytaFen
{
	public class SSMS_IDE
	{
		static public void Init(DTE application)
		{
			// Once dte is set, a second call changes nothing; a null application is logged and
			// ignored, leaving the class uninitialized.
			if (dte != null || application == null)
			{
				if (application == null)
					SA_DLL.LogError("Error: received null DTE application. This use-case is not supported. Please contact ZenroVia Technologies support for help with this issue.");
				return;
			}
			dte = application;

            string dteVersion = dte.Version;
		    string dteFileName = dte.FileName;
            string serviceCacheDll = null;
            string workbenchDll = null;

            SA_DLL.SADebugLog("DTE version: [" + dteVersion + "], FileName [" + dteFileName + "]");

            // Matched on the lower-cased executable path, so either letter case is accepted.
            bool isSsmsExecutable = dteFileName.ToLower().EndsWith("ssms.exe") || dteFileName.ToLower().EndsWith("sqlwb.exe");
            int iDteVersion = GetMajorVersion(dteVersion);

            // A host executable reporting a small major version, such as 15 from 15.0, is treated
            // as 2022, so the year-based branches below pick the newest assemblies and add-in.
            if (isSsmsExecutable && iDteVersion < 100)
            {
                iDteVersion = 2022;
                SA_DLL.SADebugLog("Detected SSMS 19 or later");
            }

            // Version ranges choose the assemblies expected to hold ServiceCache and ScriptType;
            // any other version leaves both names null, and GetType then searches loaded
            // assemblies only.
            if (iDteVersion >= 2011)
			{
				serviceCacheDll = "SqlPackageBase";
				workbenchDll = "SqlWorkbench.Interfaces";
			}
			else if (iDteVersion == 2007 || iDteVersion == 2008)
			{
				serviceCacheDll = "Microsoft.SqlServer.Management.UI.VSIntegration";
				workbenchDll = serviceCacheDll;
			}
			else if (iDteVersion == 2005)
			{
				serviceCacheDll = "Microsoft.SqlServer.SqlTools.VSIntegration.VS";
				workbenchDll = serviceCacheDll;
			}

			ServiceCacheClass = GetType("Microsoft.SqlServer.Management.UI.VSIntegration.ServiceCache", serviceCacheDll);
			// Fallback for the Express host, whose ServiceCache lives in its own assembly; when
			// found, ScriptType is also looked up there.
			if (ServiceCacheClass == null)
			{
				SA_DLL.SADebugLog("Couldn't find ServiceCache, testing for Express Edition" + serviceCacheDll);
				ServiceCacheClass = Type.GetType("Microsoft.SqlServer.Management.UI.VSIntegration.ServiceCache,Microsoft.SqlServer.Express.VSIntegration");
				if (ServiceCacheClass != null)
				{
					serviceCacheDll = "Microsoft.SqlServer.Express.VSIntegration";
					workbenchDll = serviceCacheDll;
				}
			}

			if (ServiceCacheClass == null)
			{
				// Outside the host executables, a missing ServiceCache is not reported;
				// EditorsScriptType then stays null, so NewEditor and CurrentEditor return null.
				if (isSsmsExecutable)
					SA_DLL.LogError("ServiceCache class not found in " + serviceCacheDll + ". DTE version: " + dteVersion + "\r\nPlease contact ZenroVia Technologies support for help with this issue.");
			}
			else
				EditorsScriptType = GetType("Microsoft.SqlServer.Management.UI.VSIntegration.Editors.ScriptType", workbenchDll);

            // Branches run from newest to oldest, so the first threshold the version reaches picks
            // the add-in; for example, 2017 is below 2018 and at least 2016, giving
            // SytaFen.Ssms2017.
            if (iDteVersion > 2000)
			{
				string OE_AddIn = null;

                // Object Explorer STD contextmenu extender
                if (iDteVersion >= 2022)
                {
                    OE_AddIn = "SytaFen.Ssms2022";
                }
                else if (iDteVersion >= 2018)
                {
                    OE_AddIn = "SytaFen.Ssms2019";
                }
                else if (iDteVersion >= 2016)
                {
					OE_AddIn = "SytaFen.Ssms2017";
				}
                else if (iDteVersion >= 2015)
                {
                    // Preview version of SQL Server Management Studio 2016 introduce changes that
                    // broke Object Explorer add-in. We can only warn the user.
                    System.Diagnostics.FileVersionInfo ssmsVersion = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileVersionInfo;
                    // An outdated preview build gets a warning and no add-in, leaving OE_AddIn
                    // null.
                    if (ssmsVersion.FileMinorPart <= 130 && ssmsVersion.ProductBuildPart < 13000)
                        SA_DLL.LogErrorW("The Preview version of SQL Server Management Studio 2016 is outdated and not supported. Please upgrade your SQL Server Management Studio 2016 to a more recent version. The upgrade is free.", 1);
                    else
						OE_AddIn = "SytaFen.Ssms2016";
				}
                else if (iDteVersion >= 2014)
                {
					OE_AddIn = "SytaFen.Ssms2014";
				}
                else if (iDteVersion >= 2011)
                {
					OE_AddIn = "SytaFen.Ssms2012";
				}
                else if (iDteVersion >= 2009)
                {
					OE_AddIn = "SytaFen.Ssms2008R2";
				}
                else if (iDteVersion >= 2007)
                {
					OE_AddIn = "SytaFen.Ssms2008";
				}
                else
				{
					// For older hosts, Express is recognized by its ServiceCache assembly;
					// otherwise the edition is told apart by whether GetMenuItems returns
					// ToolStripItem[].
					Type svcCache = Type.GetType("Microsoft.SqlServer.Management.UI.VSIntegration.ServiceCache,Microsoft.SqlServer.Express.VSIntegration");
                    if (svcCache == null)
                    {
                        OE_AddIn = "SytaFen.Ssms2005Ent";
                        Type interType = Type.GetType("Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer.IWinformsMenuHandler,SqlWorkbench.Interfaces");
                        if (interType != null)
                        {
                            MethodInfo getMI = interType.GetMethod("GetMenuItems");
                            if (getMI != null && getMI.ReturnType.Name.Equals("ToolStripItem[]")) // Check if it is Standard
                            {
                                OE_AddIn = "SytaFen.Ssms2005Std";
                            }
                        }
					}
                    else
                    {
                        OE_AddIn = "SytaFen.Ssms2005";
                    }
				}

				if (OE_AddIn != null)
                {
                    try
                    {
						// The assembly is loaded by name and its SytaFen.SsmsOE type instantiated;
						// a load or construction failure is logged and Init goes on.
						Assembly OE_Asm = Assembly.Load(OE_AddIn); // It searches in GAC and in BaseDirectory (installation path)
						if (OE_Asm != null)
						{
							Type OE_Type = OE_Asm.GetType("SytaFen.SsmsOE");
							if (OE_Type != null)
								Activator.CreateInstance(OE_Type);
						}
					}
					catch (Exception e)
					{
						SA_DLL.LogError(e, "Loading of Object Explorer add-in " + OE_AddIn +" failed.", "");
					}
				}
			}

            // Created after the add-in step, whether or not an add-in loaded.
            Documents = new saDocuments(dte);

			// Install CBT hook
			try
			{
				// A failing hook install is swallowed, so Init does not fail at this step.
				SA_DLL.CbtHookInit();
			}
			catch
			{
			}

		}

		static public object ScriptFactory
		{
			get
			{
				// Read once from the static ScriptFactory property of ServiceCache and kept in
				// ScriptFactoryObj; this needs Init to have found ServiceCache.
				if (ScriptFactoryObj == null)
					ScriptFactoryObj = ServiceCacheClass.GetProperty("ScriptFactory").GetValue(null, null);
				return ScriptFactoryObj;
			}
		}

		static public object NewEditor()
		{
			if (EditorsScriptType == null)
				return null;
			// The CreateNewBlankScript overload taking a ScriptType is resolved once; reading
			// ScriptFactory here also fills ScriptFactoryObj, which the Invoke below uses as its
			// target.
			if (_CreateNewBlankScript == null)
				_CreateNewBlankScript = ScriptFactory.GetType().GetMethod("CreateNewBlankScript", new Type[] { EditorsScriptType });
			return _CreateNewBlankScript.Invoke(ScriptFactoryObj, new object[]{0});
		}

		static public object CurrentEditor()
		{
			// when no document is open it returns null
			if (ServiceCacheClass == null)
				return null;
			// The host's selection monitor, read from ServiceCache, is passed to the factory's
			// GetCurrentlyActiveFrameDocView, with the MethodInfo cache field passed by ref.
			return REF.CallMethod(ScriptFactory, "GetCurrentlyActiveFrameDocView", ref _GetCurrentlyActiveFrameDocView, ServiceCacheClass.GetProperty("VSMonitorSelection").GetValue(null, null), false, null);
		}

		/// <summary>
		/// Walks private fields from the script editor control to its results page and returns that
		/// page's grid containers, or null when any link is missing.
		/// </summary>
		static public CollectionBase ResultGridContainers(object sqlScriptEditorControl)  // sqlScriptEditorControl is of type Microsoft.SqlServer.Management.UI.VSIntegration.Editors.SqlScript.SqlScriptEditorControl
		{
			if (sqlScriptEditorControl == null)
				return null;
			object m_sqlResultsControl = REF.GetField(sqlScriptEditorControl, "m_sqlResultsControl", ref _m_sqlResultsControl);
			if (m_sqlResultsControl == null)
				return null;			
			Control m_gridResultsPage = (Control)REF.GetField(m_sqlResultsControl, "m_gridResultsPage", ref _m_gridResultsPage);
			if (m_gridResultsPage == null)
				return null;
			try
			{
				// Events are not raised when result tab is closed (in SSMS 2008R2)
				Panel firstGridPanel = (Panel)REF.GetField(m_gridResultsPage,"firstGridPanel", ref _firstGridPanel); 
				// Removing before adding keeps one subscription per panel, however often this
				// method runs.
				firstGridPanel.ControlAdded -= ResPageChanged;
				firstGridPanel.ControlAdded += ResPageChanged;
				// Failures here, such as a panel without children, are swallowed so the container
				// lookup below still runs.
				Panel resFader = (Panel)firstGridPanel.Controls[0];
				resFader.ControlAdded -= ResPageChanged;
				resFader.ControlAdded += ResPageChanged;
			} 
			catch{}
			// m_gridContainers is of type Microsoft.SqlServer.Management.UI.Grid.ReferenceCountCollection BUT it is only CollectionBase
			return (CollectionBase)REF.GetField(m_gridResultsPage,"m_gridContainers",ref _m_gridContainers);
		}

		static void ResultsPageChanged(object sender, ControlEventArgs e)
		{
			// Relays panel child additions as DocumentResultsChanged.
			OnDocumentResultsChanged();
		}

		static public Control FocusedGrid
		{
			get
			{
				// The control with keyboard focus wins when its type name ends with
				// GridResultsGrid.
				Control ret = Control.FromHandle(WIN.GetFocus());
				if (ret == null || !ret.GetType().Name.EndsWith("GridResultsGrid"))
				{
					CollectionBase resGrids = ResultGridContainers(CurrentEditor());
					if (resGrids == null)
						return null;
					ret = null;
					// Otherwise a focused grid among the active editor's containers is returned,
					// or failing that the first grid found; null when there is none.
					foreach (object gridCont in resGrids)
					{
						Control grid = (Control)REF.GetField(gridCont, "m_grid");
						if (grid != null)
						{
							if (grid.Focused)
								return grid;
							if (ret == null)
								ret = grid;
						}
					}
				}
				return ret;
			}
		}

		static public void ExecuteGridCommand(string cmdName)
		{
			Control grid = FocusedGrid;
			// Nothing happens when no result grid can be found.
			if (grid == null)
				return;

			if (cmdName.EndsWith("GridColumns"))
			{
				Windows2 w2 = dte.Windows as Windows2;
				if (w2 != null)
				{
					object objTemp = null;
					Assembly AsmCurrent = Assembly.GetExecutingAssembly();
					try
					{
						// Hosts the SytaFen.GridColumnsPane type from this assembly in a new tool
						// window, then links it to the main window and docks it; errors are
						// logged.
						Window win = w2.CreateToolWindow2(null, AsmCurrent.Location, "SytaFen.GridColumnsPane", "Grid Columns", "{A7CDE33B-671D-449D-91E6-887101909AAD}", ref objTemp);
						win.Visible = true;
                        dte.MainWindow.LinkedWindows.Add(win);
						win.IsFloating = false;
					}
					catch (Exception e)
					{
						SA_DLL.LogError(e, "Create Columns Tool", e.Message);
					}
				}
			}
			else if (cmdName.EndsWith("GridCopyColumns"))
			{
				// The IUnknown pointer from GetIUnknownForObject carries a reference of its own;
				// Release balances it once ExecOECommand returns.
				IntPtr punkForGridColumns = Marshal.GetIUnknownForObject(new GridColumns());
				SA_DLL.ExecOECommand(punkForGridColumns);
				Marshal.Release(punkForGridColumns);
			}
			else if (cmdName.EndsWith("GridFind"))
			{
				// The dialog shows itself from its constructor.
				new FindInGridDlg(grid);
			}
			else
			{
				GridDataCommandID gdCmd;
				if (cmdName.EndsWith("GridCopyAll"))
					gdCmd = GridDataCommandID.CopyAll;
				else if (cmdName.EndsWith("GridCopyRows"))
					gdCmd = GridDataCommandID.CopySelectedRows;
				else if (cmdName.EndsWith("GridCopyCells"))
					gdCmd = GridDataCommandID.CopySelection;
				else if (cmdName.EndsWith("GridDataPivot"))
					gdCmd = GridDataCommandID.DataPivot;
				else if (cmdName.EndsWith("GridOpenExcel"))
					gdCmd = GridDataCommandID.OpenInExcel;
				else if (cmdName.EndsWith("GridScriptData"))
					gdCmd = GridDataCommandID.ScriptData;
				else
				{
					// Unknown command names are ignored.
					return;
				}
				IntPtr punkForGridCommand = Marshal.GetIUnknownForObject(new GridDataCommand(grid, gdCmd));
				SA_DLL.ExecOECommand(punkForGridCommand);
				Marshal.Release(punkForGridCommand);
			}
		}

		static public event System.EventHandler ActiveDocumentChanged;
		static public event System.EventHandler DocumentResultsChanged;

		static public void OnActiveDocumentChanged()
		{
			// Static events are raised with a null sender.
			if (ActiveDocumentChanged != null)
				ActiveDocumentChanged(null, System.EventArgs.Empty);
		}

		static public void OnDocumentResultsChanged()
		{
			if (DocumentResultsChanged != null)
				DocumentResultsChanged(null, EventArgs.Empty);
		}

		/// <summary>
		/// Finds a type in three steps: the named assembly by qualified name, then every assembly
		/// loaded in the current domain, then Assembly.Load of the named assembly. A null
		/// assemblyName skips the first and last steps, and a failed load returns null.
		/// </summary>
		static public Type GetType(string typeName, string assemblyName)
		{
			if (assemblyName != null)
			{
				// Search in local scope
				Type resultType = Type.GetType(typeName + "," + assemblyName);
				if (resultType != null)
				{
					SA_DLL.SADebugLog(string.Format("Found {0} in {1}. This is where we expected it.", typeName, assemblyName));
					return resultType;
				}
				SA_DLL.SADebugLog("Couldn't find " + typeName + " in " + assemblyName + ". Will search all loaded assemblies in the current domain.");
			}

			// Search in the current domain
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type resultType = asm.GetType(typeName);
				if (resultType != null)
				{
					SA_DLL.SADebugLog("Found " + typeName + " in " + asm.GetName().FullName);
					SA_DLL.SADebugLog("Assembly location: " + asm.Location);
					return resultType;
				}
			}

			if (assemblyName != null)
			{
				// Search again if not found using the local code context
				// SqlWorkbench.Interfaces is not loaded for database SQL editor query window, coming from F10 command or opening a .sql file
				try
				{
					Assembly asm = Assembly.Load(assemblyName); // searches in global GAC, if not found then in the installation folder
					SA_DLL.SADebugLog("Loaded assembly " + assemblyName);
					return asm.GetType(typeName);
				}
				catch (Exception ex)
				{
					SA_DLL.SADebugLog("EXCEPTION: " + ex.Message);
					return null;
				}
			}
			return null;
		}

		static int GetMajorVersion(string input)
		{
			// Takes the text before the first dot: 2019.0150 gives 2019 and 15.0 gives 15;
			// unparsable text gives 0.
			int posDot = input.IndexOf(".");
			string majorVersionNum = (posDot < 0) ? input : input.Substring(0, posDot);

            int parsedVersion = 0;
			int.TryParse(majorVersionNum, out parsedVersion);
			return parsedVersion;
		}

        /// <summary>
        /// Set once by Init; a non-null value marks the class as initialized.
        /// </summary>
        static public DTE dte;
		static public saDocuments Documents;

		/// <summary>
		/// Null until Init finds it; ScriptFactory and CurrentEditor read its properties.
		/// </summary>
		static Type ServiceCacheClass = null;
		internal static Type EditorsScriptType = null;
		static MethodInfo _GetCurrentlyActiveFrameDocView = null;
		static FieldInfo _m_sqlResultsControl = null;
		static FieldInfo _m_gridResultsPage = null;
		static FieldInfo _m_gridContainers = null;
		static MethodInfo _CreateNewBlankScript = null;
		static object ScriptFactoryObj = null;
		/// <summary>
		/// One delegate instance is kept so the -= in ResultGridContainers removes exactly the
		/// handler added earlier.
		/// </summary>
		static private ControlEventHandler ResPageChanged = new ControlEventHandler(ResultsPageChanged);
		static FieldInfo _firstGridPanel = null;
		
	}
}
