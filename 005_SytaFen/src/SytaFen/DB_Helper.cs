/*
 * Declares what the host and .NET plugins share. The enums cover database kinds, driver kinds,
 * token kinds, pane docking, SQL actions and object kinds. Extension methods group the database
 * kinds into dialect families. The COM interfaces through which a plugin reaches the editor,
 * connection, context, object cache and panes pass tables between them as ITable. Each interface
 * is IUnknown-based and pinned by a fixed GUID, so the order and signatures of its members make up
 * the vtable layout the other side calls through.
 */
using System;
using System.Runtime.InteropServices;

namespace SytaFen
{
  /// <summary>
  /// Values cross COM as their zero-based ordinals, so inserting or reordering members shifts the
  /// value of every later one.
  /// </summary>
  public enum DbType
  {
    dbOracle, dbSqlServer, dbMySql, dbDB2, dbSybASE, dbSybASA,
    dbAccess, dbPostgre, dbRedshift, dbSqlite, dbNetezza, dbTeradata, dbGreenplum, dbMariaDB
  };

  public enum DcType { dcOdbc, dcOci, dcAdoNet, dcMySql, dcPgLib };

  public static class EnumExtensions
  {
    /// <summary>
    /// T-SQL family: SQL Server and both Sybase kinds.
    /// </summary>
    public static bool IsTSQL(this DbType dbt)
    {
      return dbt == DbType.dbSqlServer || dbt == DbType.dbSybASA || dbt == DbType.dbSybASE;
    }

    /// <summary>
    /// PostgreSQL family, which also covers Redshift and Greenplum.
    /// </summary>
    public static bool IsPG(this DbType dbt)
    {
      return dbt == DbType.dbPostgre || dbt == DbType.dbRedshift || dbt == DbType.dbGreenplum;
    }

    public static bool IsMySQL(this DbType dbt)
    {
      return dbt == DbType.dbMySql || dbt == DbType.dbMariaDB;
    }

    /// <summary>
    /// Exact complement of IsNoDb, so it is true for SQL Server, both Sybase kinds, Postgre,
    /// Redshift, Netezza and Greenplum.
    /// </summary>
    public static bool HasDb(this DbType dbt)
    {
      return !dbt.IsNoDb();
    }

    /// <summary>
    /// The kinds listed here, plus both MySQL kinds, get false from HasDb.
    /// </summary>
    public static bool IsNoDb(this DbType dbt)
    {
      return dbt == DbType.dbOracle || dbt == DbType.dbDB2 || dbt == DbType.dbAccess ||
        dbt == DbType.dbSqlite || dbt == DbType.dbTeradata || dbt.IsMySQL();
    }

    /// <summary>
    /// True for the T-SQL kinds and Netezza only.
    /// </summary>
    public static bool IsCrossDb(this DbType dbt)
    {
      return dbt.IsTSQL() || dbt == DbType.dbNetezza;
    }

    /// <summary>
    /// Opening quote for identifiers. T-SQL and Access use '[', which SQLParser.Next pairs with
    /// ']'. MySQL and MariaDB use a backtick, and every other kind uses '"'. SQLParser also accepts
    /// '"' as a delimiter for every kind.
    /// </summary>
    public static char Delimiter(this DbType dbt)
    {
      if (dbt.IsTSQL() || dbt == DbType.dbAccess)
      {
        return '[';
      }
      if (dbt.IsMySQL())
      {
        return '`';
      }
      return '"';
    }
  }

  /// <summary>
  /// Kinds produced by SQLParser.Next. Eof is also the type of a fresh Token and of one read past
  /// the end of the text.
  /// </summary>
  public enum TokenType { Ident, DelimIdent, Number, Comment, String, Symbol, Eof };

  /// <summary>
  /// Values are set explicitly, so they don't depend on member order; IPane.Dock and
  /// ISytaFenant.DockForm use them.
  /// </summary>
  public enum PaneDock
  {
    panDockFloating = 50,
    panDockBottom = 51,
    panDockTop = 52,
    panDockLeft = 53,
    panDockRight = 54,
    panDockMainBottom = 55,
    panDockMainTop = 56,
    panDockMainLeft = 57,
    panDockMainRight = 58
  }

  /// <summary>
  /// Passed to IsaExtensionEvents.PrepareSQLCode together with the SQL it applies to.
  /// </summary>
  public enum SQLCodeAction
  {
    Execute,
    SyntaxCheck,
    SyntaxCheckAsync,
    ExplainPlan
  }

  /// <summary>
  /// Like DbType, these cross COM as ordinals, so the position of each member fixes its value.
  /// </summary>
  public enum ObjType
  {
    otNone, otServer, otDatabase, otSchema, otRole, otLogin,
    otTable, otView, otMView, otProc, otFunc, otTblFunc, otBuiltFunc, otSynonym, otSynPublic, otSequence,
    otJoinTbl, otJoinCol, otJoinColM, otObjType,
    otPackage, otPackVar, otPackConst, otPackEx, otPackType, otPackSubtype, otPackRec, otPackCur,
    otTrigger
  };



  /// <summary>
  /// Node of the tree reached from ISytaFenant.DBCache; children are read by index from 0 to Count
  /// - 1.
  /// </summary>
  [Guid("15ADDDBE-D7E3-49D4-83A9-DD4C8985B059")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface ICacheObject
  {
    string Name { get; }
    ObjType OType { get; }
    object GetProp(string propName);
    int FindChild(string Name, int objTypes);
    int Count { get; }
    ICacheObject GetChild(int Index);
  }

  /// <summary>
  /// Describes one column of an ITable, obtained through ITable.GetColumn.
  /// </summary>
  [Guid("F9F70EE7-9ECC-4C4C-A23A-231EA655D4BA")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IColumn
  {
    string DataType { get; }
    int Length { get; }
    string Name { get; }
    bool IsNull { get; }
    int Precision { get; }
    int Scale { get; }
  }

  /// <summary>
  /// ExecuteAsync returns an IntPtr handle that identifies the run in GetExecStatus, GetThreadMsg
  /// and CloseThread. GetThreadMsg also reports a message kind through its ref argument.
  /// </summary>
  [Guid("CC38BDB5-8127-4C60-96FF-D5ADD77D5257")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IConnection
  {
    DbType DBType { get; }
    DcType DCType { get; }
    ITable GetDataTable(int Index);
    int DataTableCount { get; }
    string LastError { get; }
    uint ServerVsn { get; }
    bool Execute(string SQL, bool describeOnly);
    void ExecuteInTarget(string SQL);
    string MakeAlterDDL(string ddl, bool isOraPack);
    string FormatName(string Name, bool forceDelims);
    string ConnInfo { get; set; }
    string UserPassword { get; }
    bool Autonomous { get; set; }
    IntPtr ExecuteAsync(string sql);
    int GetExecStatus(IntPtr threadID);
    void CloseThread(IntPtr threadID, bool forceCancel);
    string GetThreadMsg(IntPtr threadID, ref int msgType);
  }

  /// <summary>
  /// Reached as ISytaFenant.Context; its ObjType is a string, unlike the ObjType enum.
  /// </summary>
  [Guid("A50BD1FC-F64F-42FD-A043-396E974A4887")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IContextInfo
  {
    string DBName { get; }
    string SchemaName { get; }
    string ObjectName { get; }
    string SubName { get; }
    string ObjType { get; }
    long ObjectID { get; }
    bool IsCreate { get; set; }
  }
  
  /// <summary>
  /// Tables are indexed from 0 to TableCount - 1 and added through AddTable.
  /// </summary>
  [Guid("1C231CA8-89C9-40CE-A664-C8469BB0EAC9")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IDataAccessor
  {
    string Name { get; }
    string Description { get; }
    string FileExtensions { get; }
    string CustomParameters { get; }
    int IOType { get; }
    int TableCount { get; }
    ITable GetTable(int Index);
    string GetParam(string ParamName);
    void SetParam(string ParamName, string Value);
    bool AddTable(ITable Table);
    string LoadFile(string FileName);
    string SaveFile(string FileName);
  }

  /// <summary>
  /// CurPos and TokenPos are long offsets, NextToken and PrevToken step through tokens, and panes
  /// are indexed from 0 to PaneCount - 1.
  /// </summary>
  [Guid("C7C723C3-0A03-48CE-B697-F05EEE8902BB")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IEditor
  {
    IntPtr Handle { get; }
    long CurPos { get; set; }
    string Line { get; }
    string Text { get; }
    string SelText { get; set; }
    string NextToken();
    string PrevToken();
    long TokenPos { get; }
    int GetBookmark(int bmIndex);
    void SetBookMark(int bmIndex, int line);
    bool ExecuteSnippet(string snipName);
    bool ExecCommand(int cmd);
    int PaneCount { get; }
    IPane GetPane(int Index);
  }

  /// <summary>
  /// GetSelection returns its four bounds through out parameters; Data exposes the pane's contents
  /// as an ITable.
  /// </summary>
  [Guid("FBC4677A-E7ED-40CA-BA1E-89FB9B1EB027")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IPane
  {
    string Caption { get; }
    PaneDock Dock { get; set; }
    void Close();
    bool ExecCommand(int cmd);
    ITable Data { get; }
    IntPtr Handle { get; }
    void GetSelection(out int left, out int top, out int right, out int bottom);
    void Activate();
  }

  /// <summary>
  /// saPluginMng finds classes implementing this by comparing interface GUIDs, and it calls
  /// ExecutePlugin on a new instance each time.
  /// </summary>
  [Guid("0ECD45E3-62E9-4EDC-B9D4-B57145C73B11")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IPlugin
  {
    bool ExecutePlugin(ISytaFenant SytaFenant);
  }

  /// <summary>
  /// Handed to a plugin after saPluginMng wraps the host's IUnknown pointer. RegisterEvents and
  /// UnregisterEvents take the same IsaExtensionEvents object, and DockForm's TabImage defaults to
  /// an empty string.
  /// </summary>
  [Guid("A13EF45E-4F7E-435F-AF09-AA71B4AA20FF")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface ISytaFenant
  {
    IEditor Editor { get; }
    IConnection Connection { get; }
    IContextInfo Context { get; }
    string LoadXMLData();
    void EditSQL(string sql, string docName);
    int EditObject(string objName, string objType, bool isNew);
    void AttachWindow(IntPtr wnd);
    int ExecScript(string scriptUnit, bool showModal);
    IntPtr DockForm(IntPtr hWnd, PaneDock dockTo, string TabImage = "");
    IPane FindPane(IntPtr paneWnd);
    ISytaFenant OpenFile(string FileName, string Text, string dbName);
    bool ExecuteProject(string prjFile);
    ICacheObject DBCache { get; }
    bool Schedule(string sql, int sckind);
    bool SQLiteBackup(string destDb, string srcDB);
    int ObjectImage(string objType);
    void RegisterEvents(IsaExtensionEvents pEvents, int evtFlags);
    void UnregisterEvents(IsaExtensionEvents pEvents);
    string GetExtPropValue(string Section, string Key);
    void SetExtPropValue(string Section, string Key, string Value);
  }

  [Guid("58C18184-D4AA-474B-A882-5305D675EE10")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface ITable
  {
    string AsString { get; }
    object GetCell(int Col, int Row);
    int ColCount { get; }
    IColumn GetColumn(int Index);
    int RowCount { get; }
    bool SetCell(int Col, int Row, ref object v);
    int AddRow();
    bool DeleteRow(int row);
    bool Save();
  }

  /// <summary>
  /// Callback registered through ISytaFenant.RegisterEvents. PrepareSQLCode receives the SQL and
  /// the SQLCodeAction and returns a string.
  /// </summary>
  [Guid("1548A68F-4949-45FB-9628-6BFB164320C1")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IsaExtensionEvents
  {
    string PrepareSQLCode(string sql, SQLCodeAction sqlTask);
  }

  /// <summary>
  /// Dual interface, so it can be called through IDispatch as well as the vtable. Plugin indexes
  /// are positions in the order LoadPlugins found the plugins.
  /// </summary>
  [Guid("35C75083-8DC2-481E-8210-E30A0DE894B6")]
  [InterfaceType(ComInterfaceType.InterfaceIsDual)]
  public interface IsaPluginManager
  {
    void LoadPlugins(string dirName);
    int GetPluginCount();
    string GetPluginProp(int pluginIdx, string propName);
    bool ExecutePlugin(int pluginIdx, IntPtr saIntf);
  }
}
