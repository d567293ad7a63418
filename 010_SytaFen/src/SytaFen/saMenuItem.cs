/*
 * Builds SQL Assistant entries for the Object Explorer context menu and turns a chosen entry into
 * a command for the native SA_DLL library. DefineMenu matches the selected node's context path
 * against a fixed, ordered list of patterns. The index of the first match becomes the item's
 * oType, and the item is attached to the node's menu handler. CreateMenuItems fills a menu for
 * that oType through the abstract AddItem and AddSeparator, which subclasses supply. ExecuteCmd
 * takes a command id, parses server, database, schema, object and column names out of the node
 * context, adds the connection string, and passes the filled OECommand to SA_DLL as a COM pointer.
 * The static pattern list and its record of owners are shared by every instance.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;
using System.Text.RegularExpressions;
using System.ComponentModel.Design;
using System.Collections;
using System.Runtime.InteropServices;
using EnvDTE;
using Microsoft.SqlServer.Management.UI.VSIntegration;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;

namespace SytaFen
{
  abstract class saMenuItem: ToolsMenuItemBase {

    /// <summary>
    /// Every command id is this base plus a fixed offset, e.g. CMD_SHOWDDL = 0xEDDE + 0x09 =
    /// 0xEDE7. The ids are used as AddItem tags and, through ExecuteCmd, as OECommand.cmdId, so
    /// changing the base or an offset changes the value the native side receives.
    /// </summary>
    public const int CMD_BASE = 0xEDDE;

    public const int CMD_SHOWDDL = CMD_BASE + 0x09;
    public const int CMD_TABLEDATA = CMD_BASE + 0x1B;
    public const int CMD_EXPORTDATA = CMD_BASE + 0x34;
    public const int CMD_SCRIPTDATA = CMD_BASE + 0x36;
    public const int CMD_OBJREFERENCES = CMD_BASE + 0x5F;
    public const int CMD_TESTDATAGEN = CMD_BASE + 0x64;
    public const int CMD_UNITTESTS = CMD_BASE + 0x65;
    public const int CMD_DBLOAD = CMD_BASE + 0x69;
    public const int CMD_SCRIPT_DDL = CMD_BASE + 0x8D;
    public const int CMD_CRUD = CMD_BASE + 0x8F;
    public const int CMD_IMPORT_EXCEL = CMD_BASE + 0x97;
    public const int CMD_COMPARE_DATA = CMD_BASE + 0xAF;
    public const int CMD_COMPARE_SCHEMA = CMD_BASE + 0xB0;
    public const int CMD_DIAGRAM = CMD_BASE + 0xB3;
    public const int CMD_VISDBDOC = CMD_BASE + 0xBB;

    /// <summary>
    /// Offsets in this block fall between those of the block above. Only each sum matters, and no
    /// two sums in the class repeat.
    /// </summary>
    public const int CMD_REFACTORING = CMD_BASE + 0x50;
    public const int CMD_RENAME_OBJ = CMD_BASE + 0x55;
    public const int CMD_RENAME_SCHEMA = CMD_BASE + 0x56;
    public const int CMD_RENAME_COLUMN = CMD_BASE + 0x57;
    public const int CMD_RENAME_PROC_PAR = CMD_BASE + 0x58;
    public const int CMD_SHOW_DEPENDENCIES = CMD_BASE + 0x59;
    public const int CMD_SEARCH = CMD_BASE + 0x5A;
		public const int CMD_SEARCH_CODE_MS = CMD_BASE + 0x5C;
		public const int CMD_SEARCH_DATA_MS = CMD_BASE + 0x5D;
    public const int CMD_COLS_DEPENDENCIES = CMD_BASE + 0x60;
    public const int CMD_ADD_COLUMN = CMD_BASE + 0x6E;
    public const int CMD_DEL_COLUMN = CMD_BASE + 0x6F;
    public const int CMD_ADD_PROC_PAR = CMD_BASE + 0x70;
    public const int CMD_DEL_PROC_PAR = CMD_BASE + 0x71;
    public const int CMD_DROP_OBJ = CMD_BASE + 0x72;

    public const int CMD_SCS_BROWSER = CMD_BASE + 0x79;
    public const int CMD_SCS_GETLATEST = CMD_BASE + 0x7A;
    public const int CMD_SCS_OPENVER = CMD_BASE + 0x7B;
    public const int CMD_SCS_VIEWHIST = CMD_BASE + 0x7C;
    public const int CMD_SCS_COMMIT = CMD_BASE + 0x7D;
    public const int CMD_SCS_DIFF = CMD_BASE + 0x7E;
    public const int CMD_SCS_MERGE = CMD_BASE + 0x7F;
    public const int CMD_SCS_DELETE = CMD_BASE + 0x80;
    public const int CMD_SCS_UPD_WS_DB = CMD_BASE + 0x81;
    public const int CMD_SCS_UPD_DB_REPO = CMD_BASE + 0x82;
    public const int CMD_SCS_UPD_REPO_DB = CMD_BASE + 0x83;
    public const int CMD_SCS_SCHEDULE = CMD_BASE + 0x84;
    public const int CMD_SCS_CMP_DB_REPO = CMD_BASE + 0x85;
    public const int CMD_SCS_CMP_DB_WS = CMD_BASE + 0x86;
    public const int CMD_SCS_UPD_DB_WS = CMD_BASE + 0x87;
    public const int CMD_DBMNG_EDIT = CMD_BASE + 0xC8;
    public const int CMD_DBMNG_NEW = CMD_BASE + 0xC9;
    public const int CMD_PROFILER = CMD_BASE + 0xD8;

    /// <summary>
    /// Menu kind of this item. DefineMenu sets it to the index of the matching entry in MenuHdls,
    /// so the enum's numeric values must follow that array's order. CreateMenuItems and ExecuteCmd
    /// switch on it and also compare it by range against otDatabase.
    /// </summary>
    public DbObjectType oType;

    /// <summary>
    /// True when SA_DLL reports license type 1, which makes most captions end in " (PRO)". It is
    /// read once per instance in the constructor.
    /// </summary>
    private bool isStdLic;
    /// <summary>
    /// Node the item was created for in DefineMenu; ExecuteCmd uses it only when Parent is null.
    /// </summary>
    public INodeInformation initNode;

    /// <summary>
    /// Adds a captioned entry under prn and returns an object that can itself be passed as prn,
    /// which is how submenus such as "Safe Refactoring" get their children. CreateMenuItems passes
    /// tag 0 for those submenu headers.
    /// </summary>
    protected abstract object AddItem(object prn, string caption, int tag, Bitmap image);
    protected abstract void AddSeparator(object prn);

    /// <summary>
    /// CreateMenuItems, ExecuteCmd and the node overload of DefineMenu catch any exception and log
    /// it here, with an empty third argument, so the failure does not propagate.
    /// </summary>
    public static void LogError(Exception e, string ctx) {
      SA_DLL.LogError(e, ctx, "");
    }

    /// <summary>
    /// Pairs one context-path pattern with the owners that already received a menu item for it, so
    /// a node selected again is not given a second item.
    /// </summary>
    private sealed class MenuHdl
    {
      Regex re;
      ArrayList owns = new ArrayList();

      public MenuHdl(string pattern)
      {
        re = new Regex(pattern);
      }

      /// <summary>
      /// Returns true only for the first call with a given owner whose context matches, and records
      /// that owner. Later calls with the same owner return false even if the context matches.
      /// Owners are compared with ArrayList.IndexOf, that is, by Equals.
      /// </summary>
      public bool CheckNode(string context, object owner)
      {
        if (owns.IndexOf(owner) < 0 && re.IsMatch(context))
        {
          owns.Add(owner);
          return true;
        }
        return false;
      }
    } // MenuHdl

    private static MenuHdl[] MenuHdls = new MenuHdl[] {
      new MenuHdl("^Server\\[[^\\]]*\\]/Database\\[[^\\]]*\\]/Table\\[[^\\]]*\\]$"),
      new MenuHdl("^Server\\[[^\\]]*\\]/Database\\[[^\\]]*\\]/View\\[[^\\]]*\\]$"),
      new MenuHdl("^Server\\[[^\\]]*\\]/Database\\[[^\\]]*\\]/StoredProcedure\\[[^\\]]*\\]$"),
      new MenuHdl("^Server\\[[^\\]]*\\]/Database\\[[^\\]]*\\]/UserDefinedFunction\\[[^\\]]*\\]$"),
      new MenuHdl("^Server\\[[^\\]]*\\]/Database\\[[^\\]]*\\]/(Table|View)\\[[^\\]]*\\]/Column\\[[^\\]]*\\]$"),
      new MenuHdl("^Server\\[[^\\]]*\\]/Database\\[[^\\]]*\\]/(StoredProcedure|UserDefinedFunction)\\[[^\\]]*\\]/Param\\[[^\\]]*\\]$"),
      new MenuHdl("^Server\\[[^\\]]*\\]/Database\\[[^\\]]*\\]$"),
      new MenuHdl("^Server\\[[^\\]]*\\]/Database\\[[^\\]]*\\]/Folder\\[@Name='UserTables[^\\]]*\\]$"),
      new MenuHdl("^Server\\[[^\\]]*\\]/Database\\[[^\\]]*\\]/Folder\\[@Name='Views[^\\]]*\\]$"),
      new MenuHdl("^Server\\[[^\\]]*\\]/Database\\[[^\\]]*\\]/Folder\\[@Name='StoredProcedures[^\\]]*\\]$"),
      new MenuHdl("^Server\\[[^\\]]*\\]/Database\\[[^\\]]*\\]/Folder\\[@Name='Scalar-valuedFunctions[^\\]]*\\]$"),
      new MenuHdl("^Server\\[[^\\]]*\\]/Database\\[[^\\]]*\\]/Folder\\[@Name='Table-valuedFunctions[^\\]]*\\]$"),
      new MenuHdl("^Server\\[[^\\]]*\\]/Database\\[[^\\]]*\\]/Folder\\[@Name='UsrDbFunctions[^\\]]*\\]$"),
      new MenuHdl("^Server\\[[^\\]]*\\]/Database\\[[^\\]]*\\]/DdlTrigger\\[[^\\]]*\\]$"),
      new MenuHdl("^Server\\[[^\\]]*\\](/Folder\\[[^\\]]*\\])*$")
    };

    /// <summary>
    /// Sets the top-level caption and reads the license type for this instance.
    /// </summary>
    public saMenuItem()
    {
      Text = "SQL Assistant";
      isStdLic = SA_DLL.LicenseType() == 1;
    }

    /// <summary>
    /// Empty: choosing the top-level item itself runs nothing.
    /// </summary>
    protected override void Invoke() {
    }

    /// <summary>
    /// Creates a new instance of the same runtime type through its parameterless constructor, so
    /// isStdLic is read again. Only oType is copied and initNode stays null, so the clone's
    /// ExecuteCmd gets its node from Parent.
    /// </summary>
    public override object Clone()
    {
      saMenuItem result = (saMenuItem)Activator.CreateInstance(GetType());
      result.oType = oType;
      return result;
    }

    /// <summary>
    /// Fills item with a per-kind block from the switch, then a separator and the shared tail, so
    /// kinds with no case get only the tail. Kinds below otDatabase get Edit, diff, merge and
    /// delete under Source Control; kinds at or above it get the multi-server Search &amp;&amp;
    /// Replace submenu instead. Any exception stops filling and is logged, and the entries already
    /// added stay.
    /// </summary>
    protected void CreateMenuItems(object item) {
      try
      {
        object subItem;
        // Suffix appended to most captions when the license check is true. Captions built without
        // it, such as Script Data, never show it.
        String s = isStdLic ? " (PRO)" : "";
        switch (oType)
        {
          case DbObjectType.otDatabase:
          case DbObjectType.otTblFolder:
          case DbObjectType.otOther:
            AddItem(item, "Script Data...", CMD_SCRIPTDATA, Resources_Ssms.menuExport);
            AddItem(item, "Script DDL...", CMD_SCRIPT_DDL, Resources_Ssms.menuScriptDDL);
            AddItem(item, "Generate Test Data..." + s, CMD_TESTDATAGEN, Resources_Ssms.menuDatagen);
            AddItem(item, "Generate SQL Code..." + s, CMD_CRUD, Resources_Ssms.menuCodegen);
            AddItem(item, "Import CSV, Excel, XML Data...", CMD_IMPORT_EXCEL, Resources_Ssms.menuExcel);
            AddItem(item, "Export to...", CMD_EXPORTDATA, Resources_Ssms.menuExportTo);
            AddSeparator(item);
            // Properties is offered on the database node but not on otTblFolder or otOther, which
            // share this block.
            if (oType == DbObjectType.otDatabase)
            {
              AddItem(item, "Properties..." + s, CMD_DBMNG_EDIT, Resources_Ssms.menuProperties);
            }
            AddItem(item, "New..." + s, CMD_DBMNG_NEW, Resources_Ssms.menuNew);
            AddSeparator(item);
            AddItem(item, "Database Load Generator..." + s, CMD_DBLOAD, Resources_Ssms.menuDbLoad);
            AddItem(item, "Create Database Model..." + s, CMD_DIAGRAM, Resources_Ssms.menuDiagram);
            // The documenter entry is left out for otTblFolder only.
            if (oType != DbObjectType.otTblFolder)
            {
              AddItem(item, "Visual Database Documenter..." + s, CMD_VISDBDOC, null);
            }
            AddItem(item, "Unit Tests..." + s, CMD_UNITTESTS, Resources_Ssms.menuUnittest);
            AddItem(item, "Compare Data..." + s, CMD_COMPARE_DATA, Resources_Ssms.menuDataDiff);
            AddItem(item, "Compare Schema..." + s, CMD_COMPARE_SCHEMA, Resources_Ssms.menuSchDiff);
            break;

          case DbObjectType.otViewsFolder:
            AddItem(item, "Script Data...", CMD_SCRIPTDATA, Resources_Ssms.menuExport);
            AddItem(item, "Script DDL...", CMD_SCRIPT_DDL, Resources_Ssms.menuScriptDDL);
            AddItem(item, "Generate SQL Code..." + s, CMD_CRUD, Resources_Ssms.menuCodegen);
            AddSeparator(item);
            AddItem(item, "Unit Tests..." + s, CMD_UNITTESTS, Resources_Ssms.menuUnittest);
            AddItem(item, "Compare Schema..." + s, CMD_COMPARE_SCHEMA, Resources_Ssms.menuSchDiff);
            AddSeparator(item);
            AddItem(item, "New..." + s, CMD_DBMNG_NEW, Resources_Ssms.menuNew);
            break;

          case DbObjectType.otProcsFolder:
          case DbObjectType.otFuncFolder1:
          case DbObjectType.otFuncFolder2:
          case DbObjectType.otFuncFolder3:
            AddItem(item, "Script DDL...", CMD_SCRIPT_DDL, Resources_Ssms.menuScriptDDL);
            AddItem(item, "Generate SQL Code..." + s, CMD_CRUD, Resources_Ssms.menuCodegen);
            AddSeparator(item);
            AddItem(item, "Database Load Generator..." + s, CMD_DBLOAD, Resources_Ssms.menuDbLoad);
            AddItem(item, "Unit Tests..." + s, CMD_UNITTESTS, Resources_Ssms.menuUnittest);
            AddItem(item, "Compare Schema..." + s, CMD_COMPARE_SCHEMA, Resources_Ssms.menuSchDiff);
            AddSeparator(item);
            AddItem(item, "New..." + s, CMD_DBMNG_NEW, Resources_Ssms.menuNew);
            break;

          case DbObjectType.otTable:
            AddItem(item, "Quick Data Preview", CMD_TABLEDATA, Resources_Ssms.menuTable);
            AddItem(item, "Script Data...", CMD_SCRIPTDATA, Resources_Ssms.menuExport);
            AddItem(item, "Show DDL", CMD_SHOWDDL, Resources_Ssms.menuProc);
            AddItem(item, "Generate Test Data..." + s, CMD_TESTDATAGEN, Resources_Ssms.menuDatagen);
            AddItem(item, "Generate SQL Code..." + s, CMD_CRUD, Resources_Ssms.menuCodegen);
            AddItem(item, "Import CSV, Excel, XML Data...", CMD_IMPORT_EXCEL, Resources_Ssms.menuExcel);
            AddItem(item, "Export to...", CMD_EXPORTDATA, Resources_Ssms.menuExportTo);
            AddSeparator(item);
            AddItem(item, "Database Load Generator..." + s, CMD_DBLOAD, Resources_Ssms.menuDbLoad);
            AddItem(item, "Unit Tests..." + s, CMD_UNITTESTS, Resources_Ssms.menuUnittest);
            AddItem(item, "Compare Data..." + s, CMD_COMPARE_DATA, Resources_Ssms.menuDataDiff);
            AddItem(item, "Compare Schema..." + s, CMD_COMPARE_SCHEMA, Resources_Ssms.menuSchDiff);
            AddSeparator(item);
            AddItem(item, "Properties..." + s, CMD_DBMNG_EDIT, Resources_Ssms.menuProperties);
            AddItem(item, "New..." + s, CMD_DBMNG_NEW, Resources_Ssms.menuNew);
            AddItem(item, "Drop Table..." + s, CMD_DROP_OBJ, Resources_Ssms.menuDrop);
            AddSeparator(item);
            AddItem(item, "Show Dependencies..." + s, CMD_SHOW_DEPENDENCIES, Resources_Ssms.menuDepend);
            AddItem(item, "Show References..." + s, CMD_OBJREFERENCES, Resources_Ssms.menuReference);
            AddItem(item, "Columns Usage Report...", CMD_COLS_DEPENDENCIES, null);
						AddItem(item, "Profile Actual Table Usage...", CMD_PROFILER, Resources_Ssms.menuProfiler);
            AddSeparator(item);
            // The returned object becomes the parent of the refactoring entries below; its tag is
            // 0 because it only opens a submenu.
            subItem = AddItem(item, "Safe Refactoring", 0, null);
            AddItem(subItem, "Rename Table..." + s, CMD_RENAME_OBJ, null);
            AddItem(subItem, "Rename Column..." + s, CMD_RENAME_COLUMN, null);
            AddItem(subItem, "Drop Column..." + s, CMD_DEL_COLUMN, null);
            AddItem(subItem, "Add Column..." + s, CMD_ADD_COLUMN, null);
            break;

          case DbObjectType.otView:
            AddItem(item, "Quick Data Preview", CMD_TABLEDATA, Resources_Ssms.menuTable);
            AddItem(item, "Script Data...", CMD_SCRIPTDATA, Resources_Ssms.menuExport);
            AddItem(item, "Show DDL", CMD_SHOWDDL, Resources_Ssms.menuProc);
            AddSeparator(item);
            AddItem(item, "Database Load Generator..." + s, CMD_DBLOAD, Resources_Ssms.menuDbLoad);
            AddItem(item, "Unit Tests..." + s, CMD_UNITTESTS, Resources_Ssms.menuUnittest);
            AddSeparator(item);
            AddItem(item, "Properties..." + s, CMD_DBMNG_EDIT, Resources_Ssms.menuProperties);
            AddItem(item, "New..." + s, CMD_DBMNG_NEW, Resources_Ssms.menuNew);
            AddItem(item, "Drop View..." + s, CMD_DROP_OBJ, Resources_Ssms.menuDrop);
            AddSeparator(item);
            AddItem(item, "Show Dependencies..." + s, CMD_SHOW_DEPENDENCIES, Resources_Ssms.menuDepend);
            AddItem(item, "Show References..." + s, CMD_OBJREFERENCES, Resources_Ssms.menuReference);
            AddItem(item, "Columns Usage Report...", CMD_COLS_DEPENDENCIES, null);
						AddItem(item, "Profile Actual View Usage...", CMD_PROFILER, Resources_Ssms.menuProfiler);
            AddSeparator(item);
            subItem = AddItem(item, "Safe Refactoring", 0, null);
            AddItem(subItem, "Rename View..." + s, CMD_RENAME_OBJ, null);
            AddItem(subItem, "Rename Column..." + s, CMD_RENAME_COLUMN, null);
            break;

          case DbObjectType.otProc:
            AddItem(item, "Show DDL", CMD_SHOWDDL, Resources_Ssms.menuProc);
            AddSeparator(item);
            AddItem(item, "Database Load Generator..." + s, CMD_DBLOAD, Resources_Ssms.menuDbLoad);
            AddItem(item, "Unit Tests..." + s, CMD_UNITTESTS, Resources_Ssms.menuUnittest);
            AddSeparator(item);
            AddItem(item, "Properties..." + s, CMD_DBMNG_EDIT, Resources_Ssms.menuProperties);
            AddItem(item, "New..." + s, CMD_DBMNG_NEW, Resources_Ssms.menuNew);
            AddItem(item, "Drop Procedure..." + s, CMD_DROP_OBJ, Resources_Ssms.menuDrop);
            AddSeparator(item);
            AddItem(item, "Show Dependencies..." + s, CMD_SHOW_DEPENDENCIES, Resources_Ssms.menuDepend);
            AddItem(item, "Show References..." + s, CMD_OBJREFERENCES, Resources_Ssms.menuReference);
						AddItem(item, "Profile Execution...", CMD_PROFILER, Resources_Ssms.menuProfiler);
            AddSeparator(item);
            subItem = AddItem(item, "Safe Refactoring", 0, null);
            AddItem(subItem, "Rename Procedure..." + s, CMD_RENAME_OBJ, null);
            AddItem(subItem, "Rename Parameter..." + s, CMD_RENAME_PROC_PAR, null);
            AddItem(subItem, "Drop Parameter..." + s, CMD_DEL_PROC_PAR, null);
            AddItem(subItem, "Add Parameter..." + s, CMD_ADD_PROC_PAR, null);
            break;

          case DbObjectType.otFunc:
            AddItem(item, "Show DDL", CMD_SHOWDDL, Resources_Ssms.menuProc);
            AddSeparator(item);
            AddItem(item, "Database Load Generator..." + s, CMD_DBLOAD, Resources_Ssms.menuDbLoad);
            AddItem(item, "Unit Tests..." + s, CMD_UNITTESTS, Resources_Ssms.menuUnittest);
            AddSeparator(item);
            AddItem(item, "Properties..." + s, CMD_DBMNG_EDIT, Resources_Ssms.menuProperties);
            AddItem(item, "New..." + s, CMD_DBMNG_NEW, Resources_Ssms.menuNew);
            AddItem(item, "Drop Function..." + s, CMD_DROP_OBJ, Resources_Ssms.menuDrop);
            AddSeparator(item);
            AddItem(item, "Show Dependencies..." + s, CMD_SHOW_DEPENDENCIES, Resources_Ssms.menuDepend);
            AddItem(item, "Show References..." + s, CMD_OBJREFERENCES, Resources_Ssms.menuReference);
            AddSeparator(item);
            subItem = AddItem(item, "Safe Refactoring", 0, null);
            AddItem(subItem, "Rename Function..." + s, CMD_RENAME_OBJ, null);
            AddItem(subItem, "Rename Parameter..." + s, CMD_RENAME_PROC_PAR, null);
            AddItem(subItem, "Drop Parameter..." + s, CMD_DEL_PROC_PAR, null);
            AddItem(subItem, "Add Parameter..." + s, CMD_ADD_PROC_PAR, null);
            break;

          case DbObjectType.otColumn:
            // Column menus lead with dependency and refactoring entries, then offer data and DDL
            // actions captioned for the owning table or view.
            AddItem(item, "Show Column Dependencies..." + s, CMD_SHOW_DEPENDENCIES, Resources_Ssms.menuDepend);
            subItem = AddItem(item, "Safe Refactoring", 0, null);
            AddItem(subItem, "Rename Column..." + s, CMD_RENAME_COLUMN, null);
            AddItem(subItem, "Drop Column..." + s, CMD_DEL_COLUMN, null);
            AddItem(subItem, "Add Column..." + s, CMD_ADD_COLUMN, null);
            AddSeparator(item);
            AddItem(item, "Quick Data Preview", CMD_TABLEDATA, Resources_Ssms.menuTable);
            AddItem(item, "Script Table/View Data...", CMD_SCRIPTDATA, Resources_Ssms.menuExport);
            AddItem(item, "Show Table/View DDL", CMD_SHOWDDL, Resources_Ssms.menuProc);
            break;

          case DbObjectType.otParam:
            AddItem(item, "Show Parameter Dependencies..." + s, CMD_SHOW_DEPENDENCIES, Resources_Ssms.menuDepend);
            subItem = AddItem(item, "Safe Refactoring", 0, null);
            AddItem(subItem, "Rename Parameter..." + s, CMD_RENAME_PROC_PAR, null);
            AddItem(subItem, "Drop Parameter..." + s, CMD_DEL_PROC_PAR, null);
            AddItem(subItem, "Add Parameter..." + s, CMD_ADD_PROC_PAR, null);
            AddSeparator(item);
            AddItem(item, "Show Procedure DDL", CMD_SHOWDDL, Resources_Ssms.menuProc);
            break;

          case DbObjectType.otDDLTrigger:
            AddItem(item, "Show DDL", CMD_SHOWDDL, Resources_Ssms.menuProc);
            AddSeparator(item);
            AddItem(item, "Database Load Generator..." + s, CMD_DBLOAD, Resources_Ssms.menuDbLoad);
            AddItem(item, "Unit Tests..." + s, CMD_UNITTESTS, Resources_Ssms.menuUnittest);
            break;
        }
        // This separator comes before the shared tail for every kind, including kinds with no case
        // above.
        AddSeparator(item);
				if (oType >= DbObjectType.otDatabase) {
          // "&&" shows one literal ampersand, since a single '&' marks a menu access key.
          subItem = AddItem(item, "Search && Replace", 0, null);
          AddItem(subItem, "Code Search && Replace (Multi-Server)..." + s, CMD_SEARCH_CODE_MS, Resources_Ssms.menuSearchCode);
          AddItem(subItem, "Data Search && Replace (Multi-Server)..." + s, CMD_SEARCH_DATA_MS, Resources_Ssms.menuSearchData);
        }
        subItem = AddItem(item, "Source Control", 0, null);
        AddItem(subItem, "Repository Browser..." + s, CMD_SCS_BROWSER, Resources_Ssms.menuSCSBrowser);
        AddSeparator(subItem);
        // Per-object actions are added only for kinds ordered below otDatabase. The workspace and
        // repository entries after this block are added for every kind.
        if (oType < DbObjectType.otDatabase)
        {
          AddItem(subItem, "Edit" + s, CMD_SCS_OPENVER, Resources_Ssms.menuSCSOpen);
          AddItem(subItem, "Show Differences..." + s, CMD_SCS_DIFF, Resources_Ssms.menuSCSShowDiff);
          AddItem(subItem, "3-way Merge..." + s, CMD_SCS_MERGE, null);
          AddSeparator(subItem);
          AddItem(subItem, "Delete Object..." + s, CMD_SCS_DELETE, Resources_Ssms.menuSCSDelete);
          AddSeparator(subItem);
        }

        AddItem(subItem, "Update Workspace From Database..." + s, CMD_SCS_UPD_WS_DB, Resources_Ssms.menuSCSUpdateWSfromDB);
        AddItem(subItem, "View/Commit Changes to Database..." + s, CMD_SCS_UPD_DB_WS, Resources_Ssms.menuSCSUpdateDBfromWS);
        AddSeparator(subItem);
        AddItem(subItem, "Update Database from Repository..." + s, CMD_SCS_UPD_DB_REPO, Resources_Ssms.menuSCSUpdateDBfromRepo);
        AddItem(subItem, "Update Repository from Database..." + s, CMD_SCS_UPD_REPO_DB, Resources_Ssms.menuSCSUpdateRepoFromDB);
        AddItem(subItem, "Schedule..." + s, CMD_SCS_SCHEDULE, Resources_Ssms.menuSCSSchedule);
        AddSeparator(subItem);
        AddItem(subItem, "Compare Database to Repository..." + s, CMD_SCS_CMP_DB_REPO, Resources_Ssms.menuSCSCompDBtoRepo);
        AddItem(subItem, "Compare Database to Workspace..." + s, CMD_SCS_CMP_DB_WS, Resources_Ssms.menuSCSCompDBtoWS);
        AddSeparator(subItem);
        AddItem(subItem, "Get Latest From Repository" + s, CMD_SCS_GETLATEST, Resources_Ssms.menuSCSGet);
        AddItem(subItem, "View Change History..." + s, CMD_SCS_VIEWHIST, Resources_Ssms.menuSCSHist);

      }
      catch (Exception e)
      {
        LogError(e, "Create context menu items");
      }
    }
 
    /// <summary>
    /// Reads a property by name through reflection, ignoring case and visibility, so it reaches
    /// members the compile-time types do not expose. Returns null when no such property exists. A
    /// null obj throws, and two properties differing only in case throw AmbiguousMatchException.
    /// </summary>
    public object GetProp(object obj, string propName)
    {
      PropertyInfo pi = obj.GetType().GetProperty(propName, BindingFlags.IgnoreCase |
          BindingFlags.Instance | BindingFlags.Static |
          BindingFlags.Public | BindingFlags.NonPublic);
      if (pi == null)
        return null;
      return pi.GetValue(obj, null);
    }

    /// <summary>
    /// Builds an OECommand for cmd_id from the node's context path and hands it to SA_DLL. The
    /// regex is chosen by oType. A context that does not match sends nothing and logs nothing,
    /// while any thrown failure is logged with the command id.
    /// </summary>
    public void ExecuteCmd(int cmd_id)
    {
      try
      {
        Regex re;
        // otOther and otDDLTrigger are tested first, so the otDatabase range test below cannot
        // claim them.
        if (oType == DbObjectType.otOther)
        {
          // Only the server name is taken; everything after it, folders included, is ignored.
          re = new Regex(@"^Server\[@Name='(?<Server>[^']*)'\].*$");
        }
        else if (oType == DbObjectType.otDDLTrigger)
        {
          re = new Regex(@"^Server\[@Name='(?<Server>[^']*)'\]/Database\[@Name='(?<Database>[^']*)'\]/DdlTrigger\[@Name='(?<Object>[^']*)'\]$");
        }
				else if (oType >= DbObjectType.otDatabase) {
					// Matches the database node or one folder directly under it; Object, Schema
					// and Column stay empty.
					re = new Regex(@"^Server\[@Name='(?<Server>[^']*)'\]/Database\[@Name='(?<Database>[^']*)'\](/Folder\[[^\]]*\])?$");
				}
        else if (oType == DbObjectType.otColumn || oType == DbObjectType.otParam)
        {
          // For example, "Server[@Name='s']/Database[@Name='d']/Table[@Name='t' and
          // @Schema='dbo']/Column[@Name='c']" gives Server s, Database d, Object t, Schema dbo and
          // Column c.
          re = new Regex(@"^Server\[@Name='(?<Server>[^']*)'\]/Database\[@Name='(?<Database>[^']*)'\]/(Table|View|StoredProcedure|UserDefinedFunction)\[@Name='(?<Object>[^']*)' and @Schema='(?<Schema>[^']*)'\]/(Column|Param)\[@Name='(?<Column>[^']*)'\]$");
        }
        else
        {
          re = new Regex(@"^Server\[@Name='(?<Server>[^']*)'\]/Database\[@Name='(?<Database>[^']*)'\]/(Table|View|StoredProcedure|UserDefinedFunction)\[@Name='(?<Object>[^']*)' and @Schema='(?<Schema>[^']*)'\]$");
        }
        // Parent, when set, takes precedence over the node recorded at creation.
        INodeInformation node = (Parent != null) ? Parent : initNode;
        Match m = re.Match(node.Context);
        if (m.Success)
        {
          OECommand cmd = new OECommand();
          // A group name absent from the chosen pattern yields an empty Value rather than an
          // exception. So Column is "" for a table, and Object is "" for a database.
          cmd.Server = m.Groups["Server"].Value;
          cmd.Column = m.Groups["Column"].Value;
          cmd.dbObject = m.Groups["Object"].Value;
          if (oType == DbObjectType.otDDLTrigger)
          {
            // The trigger pattern has no Schema group, so the trigger name is sent as Schema too.
            cmd.Schema = cmd.dbObject;
          }
          else
          {
            cmd.Schema = m.Groups["Schema"].Value;
          }
          cmd.Database = m.Groups["Database"].Value;
          // The server-only pattern never captures a database, so master is used for otOther.
          if (oType == DbObjectType.otOther && cmd.Database == "")
          {
            cmd.Database = "master";
          }
          // Folder kinds pass the kind of objects they list, and the three function folders share
          // "func". Other kinds leave Folder unset here.
          switch (oType)
          {
            case DbObjectType.otTblFolder:
              cmd.Folder = "table";
              break;
            case DbObjectType.otViewsFolder:
              cmd.Folder = "view";
              break;
            case DbObjectType.otProcsFolder:
              cmd.Folder = "proc";
              break;
            case DbObjectType.otFuncFolder1: //scalar
            case DbObjectType.otFuncFolder2: //table
            case DbObjectType.otFuncFolder3:
              cmd.Folder = "func";
              break;
          }
          cmd.cmdId = cmd_id;
          // A new object defaults to schema dbo when the path gave none, e.g. from the database
          // node or a folder. otOther nodes keep an empty schema.
          if (cmd_id == CMD_DBMNG_NEW && cmd.Schema == "" && oType != DbObjectType.otOther)
          {
            cmd.Schema = "dbo";
          }
          // Connection and ConnectionString are read by name through GetProp. If either is
          // missing, a null dereference throws and is logged below.
          object connection = GetProp(node, "Connection");
          cmd.ConnString = GetProp(connection, "ConnectionString").ToString();
          // Passes the command as a COM IUnknown pointer. GetIUnknownForObject adds a reference,
          // which Release gives back after the native call returns.
          IntPtr ptr = Marshal.GetIUnknownForObject(cmd);
          SA_DLL.ExecOECommand(ptr);
          Marshal.Release(ptr);
        }
      }
      catch (Exception e)
      {
        LogError(e, "Execute command #" + cmd_id.ToString());
      }
    }

    /// <summary>
    /// Only the first selected node gets a menu item, and nothing is added when no node is
    /// selected. Exceptions from GetSelectedNodes are not caught here.
    /// </summary>
    public static void DefineMenu(IObjectExplorerService objectExplorer, Type menuItemType)
    {
      INodeInformation[] nodes;
      int numSelected;

      objectExplorer.GetSelectedNodes(out numSelected, out nodes);

      if (numSelected > 0)
      {
        DefineMenu(nodes[0], menuItemType);
      }
    }

    //Called when a node is selected
    public static void DefineMenu(INodeInformation node, Type menuItemType)
    {
      //Find owner to add menu
      try
      {
        // The node's menu handler service is cast to HierarchyObject. Any other type throws, which
        // is logged, and no item is added.
        HierarchyObject currObject = (HierarchyObject)node.GetService(typeof(IMenuHandler));
        // The first pattern whose CheckNode returns true wins. The patterns exclude each other and
        // CheckNode records the owner, so selecting the same node again finds no new match and
        // adds nothing.
        for (int i = 0; i < MenuHdls.Length; i++)
        {
          if (MenuHdls[i].CheckNode(node.Context, currObject))
          {
            // menuItemType needs a parameterless constructor and must be an oeMenuItem; otherwise
            // creation or the cast throws and is logged.
            oeMenuItem menuItem = (oeMenuItem)Activator.CreateInstance(menuItemType);
            // The pattern index becomes the item kind, which is why the order of MenuHdls must
            // match DbObjectType.
            menuItem.oType = (DbObjectType)i;
            menuItem.initNode = node;
            currObject.AddChild(String.Empty, menuItem);
            break;
          }
        }
      }
      catch (Exception e)
      {
        LogError(e, "Define Object Explorer context menu");
      }
    }
  } // saMenuItem
}
