/*
 * Reaches SQL Server Management Studio internals through reflection. Init records the DTE object,
 * loads the ServiceCache and ScriptType types from an assembly chosen by the IDE version string,
 * loads a version-specific Object Explorer assembly, and creates the document manager. Later calls
 * read the script factory from ServiceCache to get the active script editor, then walk its private
 * fields down to the result grid containers to find the focused grid. ExecuteGridCommand turns a
 * command name into a tool window, a find dialog or a COM object handed to native code, and two
 * static events signal active-document and result-grid changes.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Collections;
using System.Reflection;
using System.Diagnostics;
using EnvDTE;
using EnvDTE80;
using SytaFen.Utils;

namespace SytaFen
{
	public class SSMS_IDE
	{
		/// <summary>
		/// Set once in Init; when neither candidate assembly supplies the type it stays null, and
		/// CurrentEditor then returns null.
		/// </summary>
		private static Type ServiceCacheClass = null;
		private static Type EditorsScriptType = null;

		/// <summary>
		/// Each is handed by ref to the matching REF call below, one per private member name looked
		/// up.
		/// </summary>
		private static MethodInfo _GetCurrentlyActiveFrameDocView = null;
		private static FieldInfo _m_sqlResultsControl = null;
		private static FieldInfo _m_gridResultsPage = null;
		private static FieldInfo _m_gridContainers = null;
		private static MethodInfo _CreateNewBlankScript = null;
		private static object ScriptFactoryObj = null;
		public static DTE dte = null;
		public static saDocuments Documents = null;
		public static event EventHandler ActiveDocumentChanged;
		public static event EventHandler DocumentResultsChanged;
		/// <summary>
		/// A single delegate instance, so that removing it and then adding it again in
		/// ResultGridContainers leaves at most one subscription per panel.
		/// </summary>
		private static ControlEventHandler ResPageChanged = new ControlEventHandler(ResultsPageChanged);

		/// <summary>
		/// Runs once: a second call, or a null application, returns at once. Failures to find types
		/// or load the Object Explorer assembly are logged, not thrown, and errors from CbtHookInit
		/// are swallowed.
		/// </summary>
		public static void Init(EnvDTE.DTE application)
		{
			if (dte != null || application == null)
				return;

			dte = application;

			string ideVersion = dte.Version;
			// A version string of four characters or fewer uses the .VS assembly for both types;
			// one starting with "201" takes ServiceCache from SqlPackageBase and ScriptType from
			// SqlWorkbench.Interfaces; any other uses the plain VSIntegration assembly. For
			// example, "9.0" has length 3, so both names get the .VS assembly.
			string SqlToolsAssembly1, SqlToolsAssembly2;

			// Look for the VSIntegration dll
			if (ideVersion.Length <= 4)
				SqlToolsAssembly1 = SqlToolsAssembly2 = "Microsoft.SqlServer.SqlTools.VSIntegration.VS";
			else if (ideVersion.Substring(0, 3).Equals("201"))
			{
				SqlToolsAssembly1 = "SqlPackageBase";
				SqlToolsAssembly2 = "SqlWorkbench.Interfaces";
			}
			else
				SqlToolsAssembly1 = SqlToolsAssembly2 = "Microsoft.SqlServer.SqlTools.VSIntegration";

			// The ServiceCache class is used heavily to access SSMS objects
			ServiceCacheClass = Type.GetType("Microsoft.SqlServer.Management.UI.VSIntegration.ServiceCache," + SqlToolsAssembly1);
			// Fallback: if ServiceCache is not found in the first choice, both types are looked up
			// in the Express assembly instead.
			if (ServiceCacheClass == null)
			{
				SqlToolsAssembly1 = "Microsoft.SqlServer.Express.VSIntegration";
                SqlToolsAssembly2 = SqlToolsAssembly1;
				ServiceCacheClass = Type.GetType("Microsoft.SqlServer.Management.UI.VSIntegration.ServiceCache," + SqlToolsAssembly1);
			}
			if (ServiceCacheClass == null)
				SA_DLL.LogError("ServiceCache class not found in " + SqlToolsAssembly1);

			// The ScriptType enum is used to create a new scripting window
			EditorsScriptType = Type.GetType("Microsoft.SqlServer.Management.UI.VSIntegration.Editors.ScriptType," + SqlToolsAssembly2);
			if (EditorsScriptType == null)
				SA_DLL.LogError("ScriptType type not found in " + SqlToolsAssembly2);

			// Load Object Explorer assembly
			int ssmsYear;
			// The first four characters of the IDE version are read as a year; anything not above
			// 2000, or a version string shorter than four characters, skips Object Explorer
			// loading.
			if (ideVersion.Length >= 4 && Int32.TryParse(ideVersion.Substring(0, 4), out ssmsYear) && ssmsYear > 2000)
			{
				string OEAssembly = null;
				// Years are checked from newest down, so the first threshold reached wins; for
				// example 2017 is below 2018 but at least 2016, which gives SytaFen.Ssms2017.
				if (ssmsYear >= 2018)
					OEAssembly = "SytaFen.Ssms2019";
				else if (ssmsYear >= 2016)
					OEAssembly = "SytaFen.Ssms2017";
				else if (ssmsYear >= 2015)
				{
					// For 2015 the host process's file version decides: a minor part of at most
					// 130 together with a build part below 13000 only shows a warning and leaves
					// OEAssembly null.
					FileVersionInfo ver = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileVersionInfo;
					if (ver.FileMinorPart <= 130 && ver.ProductBuildPart < 13000)
					{
						// SSMS2016 RC0 may be: 13.0.116.45
						// SSMS2016 final:  13.0.16106.4
						// SSMS loses compatibility with SA between RC0 and RC1
						SA_DLL.LogErrorW(
							  "The Preview version of SQL Server Management Studio 2016 is outdated and not supported. "
							+ "Please upgrade your SQL Server Management Studio 2016 to a more recent version. "
							+ "The upgrade is free.", 1);
					}
					else
						OEAssembly = "SytaFen.Ssms2016";
				}
				else if (ssmsYear >= 2014)
					OEAssembly = "SytaFen.Ssms2014";
				else if (ssmsYear >= 2011)
					OEAssembly = "SytaFen.Ssms2012";
				else if (ssmsYear >= 2009)
					OEAssembly = "SytaFen.Ssms2008R2";
				else if (ssmsYear >= 2007)
					OEAssembly = "SytaFen.Ssms2008";
				else
				{
					// Below 2007: if the Express ServiceCache type exists, the Express assembly is
					// used. Otherwise the Ent assembly is the default, switched to Std when
					// IWinformsMenuHandler.GetMenuItems returns ToolStripItem[].
					Type ExpressClass = Type.GetType("Microsoft.SqlServer.Management.UI.VSIntegration.ServiceCache,Microsoft.SqlServer.Express.VSIntegration");
					if (ExpressClass == null)
					{
						OEAssembly = "SytaFen.Ssms2005Ent";
						Type tp = Type.GetType("Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer.IWinformsMenuHandler,SqlWorkbench.Interfaces");
						if (tp != null)
						{
							MethodInfo method = tp.GetMethod("GetMenuItems");
							if (method != null && method.ReturnType.Name.Equals("ToolStripItem[]"))
								OEAssembly = "SytaFen.Ssms2005Std"; // Standard
						}
					}
					else
						OEAssembly = "SytaFen.Ssms2005"; // Express
				}

				// OEAssembly stays null only in the outdated 2015 case. The loaded assembly's
				// SytaFen.SsmsOE is constructed and the instance is not kept here; any load or
				// constructor exception is logged.
				if (OEAssembly != null)
				{
					try
					{
						Assembly asm = Assembly.Load(OEAssembly);
						if (asm != null)
						{
							Type ossmstype = asm.GetType("SytaFen.SsmsOE");
							if (ossmstype != null)
								Activator.CreateInstance(ossmstype);
						}
					}
					catch (Exception ex)
					{
						SA_DLL.LogError(ex, "Loading of Object Explorer add-in " + OEAssembly + " failed.", "");
					}
				}
			}

			// Create manager for all documents
			Documents = new saDocuments(dte);

			// Documents is already set before this, so Init completes with it even when the hook
			// setup throws.
			try
			{
				SA_DLL.CbtHookInit();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Read from ServiceCache's static ScriptFactory property on first access, then cached in
		/// ScriptFactoryObj.
		/// </summary>
		public static object ScriptFactory
		{
			get
			{
				if (ScriptFactoryObj == null)
					ScriptFactoryObj = ServiceCacheClass.GetProperty("ScriptFactory").GetValue(null, null);

				return ScriptFactoryObj;
			}
		}

		/// <summary>
		/// The first call reads ScriptFactory, which fills ScriptFactoryObj, the target Invoke then
		/// uses. CreateNewBlankScript(ScriptType) is called with 0 as its argument.
		/// </summary>
		public static object NewEditor()
		{
			if (_CreateNewBlankScript == null)
				_CreateNewBlankScript = ScriptFactory.GetType().GetMethod("CreateNewBlankScript", new Type[] { EditorsScriptType });

			return _CreateNewBlankScript.Invoke(ScriptFactoryObj, new object[] { 0 });
		}

		/// <summary>
		/// Asks the script factory for the active frame's document view, passing ServiceCache's
		/// VSMonitorSelection value.
		/// </summary>
		public static object CurrentEditor()
		{
			if (ServiceCacheClass == null)
				return null;

			return REF.CallMethod(ScriptFactory, "GetCurrentlyActiveFrameDocView", ref _GetCurrentlyActiveFrameDocView,
				ServiceCacheClass.GetProperty("VSMonitorSelection").GetValue(null, null), false, null);
		}

		/// <summary>
		/// Follows private fields m_sqlResultsControl, then m_gridResultsPage, then
		/// m_gridContainers, returning null as soon as a step yields null. On the way it hooks
		/// ResultsPageChanged to firstGridPanel and its first child control, so grids added later
		/// raise DocumentResultsChanged. Failures while hooking are ignored and do not stop the
		/// container lookup.
		/// </summary>
		public static CollectionBase ResultGridContainers(object sqlScriptEditorControl)
		{
			if (sqlScriptEditorControl == null)
				return null;

			object sqlResultsControl = REF.GetField(sqlScriptEditorControl, "m_sqlResultsControl", ref _m_sqlResultsControl);
			if (sqlResultsControl == null)
				return null;

			Control gridResultsPage = (Control)REF.GetField(sqlResultsControl, "m_gridResultsPage", ref _m_gridResultsPage);
			if (gridResultsPage == null)
				return null;

			try
			{
				Panel firstGridPanel = (Panel)REF.GetField(gridResultsPage, "firstGridPanel", ref _firstGridPanel);
				// Removing before adding keeps repeated calls from stacking handlers.
				firstGridPanel.ControlAdded -= ResPageChanged;
				firstGridPanel.ControlAdded += ResPageChanged;
				firstGridPanel = (Panel)firstGridPanel.Controls[0];
				firstGridPanel.ControlAdded -= ResPageChanged;
				firstGridPanel.ControlAdded += ResPageChanged;
			}
			catch
			{
			}

			return (CollectionBase)REF.GetField(gridResultsPage, "m_gridContainers", ref _m_gridContainers);
		}
		private static void ResultsPageChanged(object sender, ControlEventArgs e)
		{
			SSMS_IDE.OnDocumentResultsChanged();
		}

		private static FieldInfo _firstGridPanel = null;

		/// <summary>
		/// Uses the window with keyboard focus when its type name ends in GridResultsGrid.
		/// Otherwise it scans the current editor's grid containers and returns the first focused
		/// m_grid, else the first non-null grid, else null.
		/// </summary>
		public static Control FocusedGrid
		{
			get
			{
				Control FirstWin = Control.FromHandle(WIN.GetFocus());

				if (FirstWin == null || !FirstWin.GetType().Name.EndsWith("GridResultsGrid"))
				{
					CollectionBase cls = SSMS_IDE.ResultGridContainers(SSMS_IDE.CurrentEditor());
					if (cls == null)
						return null;

					FirstWin = null;
					foreach (object o in cls)
					{
						Control win = (Control)REF.GetField(o, "m_grid");
						if (win != null && win.Focused)
							return win;

						if (FirstWin == null)
							FirstWin = win;
					}
				}

				return FirstWin;
			}
		}

		/// <summary>
		/// Matches only the end of cmdName, so any prefix is accepted; does nothing when no grid is
		/// found.
		/// </summary>
		public static void ExecuteGridCommand(string cmdName)
		{
			Control grid = FocusedGrid;
			if (grid == null)
				return;
	
			if (cmdName.EndsWith("GridColumns"))
			{
				// Only when the windows collection is a Windows2: creates the GridColumnsPane tool
				// window from this assembly, shows it, links it to the main window and clears
				// IsFloating. Failures are logged.
				if (dte.Windows is EnvDTE80.Windows2 win2)
				{
					object retOb = null;
					Assembly assembly = Assembly.GetExecutingAssembly();
					try
					{
						Window win = win2.CreateToolWindow2(null, assembly.Location,
							"SytaFen.GridColumnsPane", "Grid Columns", "{A7CDE33B-671D-449D-91E6-887101909AAD}", ref retOb);
						win.Visible = true;
						dte.MainWindow.LinkedWindows.Add(win);
						win.IsFloating = false;
					}
					catch (Exception ex)
					{
						SA_DLL.LogError(ex, "Create Columns Tool", ex.Message);
					}
				}
			}
			else if (cmdName.EndsWith("GridCopyColumns"))
			{
				// The COM reference from GetIUnknownForObject is released right after
				// ExecOECommand returns.
				IntPtr unk = Marshal.GetIUnknownForObject(new GridColumns());
				Utils.SA_DLL.ExecOECommand(unk);
				Marshal.Release(unk);
			}
            else if (cmdName.EndsWith("GridFind"))
            {
				// The dialog is built from the grid and not kept here.
				new FindInGridDlg(grid);
            }
			else
			{
				// An unrecognised suffix returns without running anything.
				GridDataCommandID cmd;
				if (cmdName.EndsWith("GridCopyAll"))
					cmd = GridDataCommandID.CopyAll;
				else if (cmdName.EndsWith("GridCopyRows"))
					cmd = GridDataCommandID.CopySelectedRows;
				else if (cmdName.EndsWith("GridCopyCells"))
					cmd = GridDataCommandID.CopySelection;
				else if (cmdName.EndsWith("GridDataPivot"))
					cmd = GridDataCommandID.DataPivot;
				else if (cmdName.EndsWith("GridOpenExcel"))
					cmd = GridDataCommandID.OpenInExcel;
				else if (cmdName.EndsWith("GridScriptData"))
					cmd = GridDataCommandID.ScriptData;
				else
					return;

				IntPtr unk = Marshal.GetIUnknownForObject(new GridDataCommand(grid, cmd));
				Utils.SA_DLL.ExecOECommand(unk);
				Marshal.Release(unk);
			}
		}

		/// <summary>
		/// Raises the event with a null sender; does nothing when there are no subscribers.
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
