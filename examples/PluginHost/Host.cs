// Stand-ins for the native core's side of the plug-in contract: the host object (ISytaFenant)
// it hands to plug-ins, with its editor, result grid pane, connection and context, its extension
// properties (kept in a file) and its docking of plug-in forms.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SytaFen;

namespace PluginHost
{
  /// <summary>
  /// Serves the plug-in contract from a few WinForms controls. It holds one editor over the text
  /// box, whose only pane is the result grid, plus a connection and a context fixed at
  /// construction. It also keeps the extension properties loaded from propsFile, the registered
  /// event hooks that PrepareSQL runs, and the forms shown through DockForm.
  /// </summary>
  [ComVisible(true)]
  public class Host : ISytaFenant
  {
    /// <summary>
    /// Read anew at each use, so every throwing member gets its own NotImplementedException;
    /// members that throw it are not served by this host.
    /// </summary>
    static Exception NI { get { return new NotImplementedException(); } }

    /// <summary>
    /// Read once in the constructor and rewritten whole by every SetExtPropValue.
    /// </summary>
    readonly string propsFile;
    readonly TextBox editorText;
    /// <summary>
    /// Keys are Section and Key joined by a dot, the same form the file's lines use before their
    /// '='.
    /// </summary>
    readonly Dictionary<string, string> props = new Dictionary<string, string>();
    /// <summary>
    /// Hooks run in the order they were registered; registering one twice makes it run twice, and
    /// UnregisterEvents removes one registration per call.
    /// </summary>
    readonly List<IsaExtensionEvents> events = new List<IsaExtensionEvents>();
    /// <summary>
    /// Forms shown through DockForm that are still open; each removes itself when it closes, so
    /// MainForm's closing loop only meets live forms.
    /// </summary>
    public readonly List<Form> Docked = new List<Form>();
    readonly HostEditor editor;
    readonly HostConnection connection;
    readonly HostContext context;

    public Host(TextBox editorText, DataGridView grid, string propsFile, DbType dbType, uint serverVsn)
    {
      this.propsFile = propsFile;
      this.editorText = editorText;
      // Each line is split at its first '=': "Grid.Width=120" gives key "Grid.Width" and value
      // "120", and "a.b=x=y" keeps "x=y". Lines with no '=' or a leading '=' are skipped, and a
      // later line with the same key wins.
      if (File.Exists(propsFile))
        foreach (var line in File.ReadAllLines(propsFile))
        {
          int p = line.IndexOf('=');
          if (p > 0) props[line.Substring(0, p)] = line.Substring(p + 1);
        }
      // The grid is pane 0 and the only pane, so GetPane(0) is the result grid.
      editor = new HostEditor(editorText, new[] { new HostPane(grid) });
      connection = new HostConnection(dbType, serverVsn);
      context = new HostContext(grid);
    }

    public IEditor Editor { get { return editor; } }
    public IConnection Connection { get { return connection; } }
    public IContextInfo Context { get { return context; } }

    public IntPtr DockForm(IntPtr hWnd, PaneDock dockTo, string TabImage = "")
    {
      // hWnd must be the handle of a Form of this process; the same handle is returned.
      var form = (Form)Control.FromHandle(hWnd);
      // No docking frame here: the pane is placed beside the host's window, below or to the right.
      var main = editorText.FindForm();
      form.StartPosition = FormStartPosition.Manual;
      // With the main window at Left 100, Top 50, Right 740, Bottom 450, panDockBottom puts the
      // form at (100, 450) and any other dock value puts it at (740, 50).
      form.Location = dockTo == PaneDock.panDockBottom ? new Point(main.Left, main.Bottom) : new Point(main.Right, main.Top);
      Docked.Add(form);
      form.FormClosed += (o, a) => Docked.Remove(form);
      form.Show();
      return hWnd;
    }

    public IPane FindPane(IntPtr paneWnd)
    {
      // Null when the handle belongs to no control of this process; otherwise a new wrapper on
      // each call.
      var c = Control.FromHandle(paneWnd);
      return c == null ? null : new HostPane(c);
    }

    public void RegisterEvents(IsaExtensionEvents pEvents, int evtFlags) { events.Add(pEvents); }
    public void UnregisterEvents(IsaExtensionEvents pEvents) { events.Remove(pEvents); }

    /// <summary>What the core does before it executes: every registered hook rewrites the SQL; "" stops the run.</summary>
    public string PrepareSQL(string sql)
    {
      // Iterating a copy lets a hook register or unregister hooks while the loop runs. Each hook
      // gets the previous hook's result, so "" from one hook still reaches the hooks after it, and
      // the last hook's result is returned.
      foreach (var ev in events.ToArray())
        sql = ev.PrepareSQLCode(sql, SQLCodeAction.Execute);
      return sql;
    }

    public string GetExtPropValue(string Section, string Key)
    {
      string v;
      // A missing property gives null, not "".
      return props.TryGetValue(Section + "." + Key, out v) ? v : null;
    }

    public void SetExtPropValue(string Section, string Key, string Value)
    {
      props[Section + "." + Key] = Value;
      // Every set rewrites the whole file from the dictionary in one key=value line per entry, so
      // the constructor can read it back.
      File.WriteAllLines(propsFile, props.Select(kv => kv.Key + "=" + kv.Value));
    }

    public string LoadXMLData() { throw NI; }
    public void EditSQL(string sql, string docName) { throw NI; }
    public int EditObject(string objName, string objType, bool isNew) { throw NI; }
    public void AttachWindow(IntPtr wnd) { throw NI; }
    public int ExecScript(string scriptUnit, bool showModal) { throw NI; }
    public ISytaFenant OpenFile(string FileName, string Text, string dbName) { throw NI; }
    public bool ExecuteProject(string prjFile) { throw NI; }
    public ICacheObject DBCache { get { throw NI; } }
    public bool Schedule(string sql, int sckind) { throw NI; }
    public bool SQLiteBackup(string destDb, string srcDB) { throw NI; }
    public int ObjectImage(string objType) { throw NI; }
  }

  public class HostEditor : IEditor
  {
    static Exception NI { get { return new NotImplementedException(); } }
    readonly TextBox text;
    readonly HostPane[] panes;

    public HostEditor(TextBox text, HostPane[] panes) { this.text = text; this.panes = panes; }

    public IntPtr Handle { get { return text.Handle; } }
    public string Text { get { return text.Text; } }
    public int PaneCount { get { return panes.Length; } }
    /// <summary>
    /// Only index 0 exists; any other index throws from the array.
    /// </summary>
    public IPane GetPane(int Index) { return panes[Index]; }

    public long CurPos { get { throw NI; } set { throw NI; } }
    public string Line { get { throw NI; } }
    public string SelText { get { throw NI; } set { throw NI; } }
    public string NextToken() { throw NI; }
    public string PrevToken() { throw NI; }
    public long TokenPos { get { throw NI; } }
    public int GetBookmark(int bmIndex) { throw NI; }
    public void SetBookMark(int bmIndex, int line) { throw NI; }
    public bool ExecuteSnippet(string snipName) { throw NI; }
    public bool ExecCommand(int cmd) { throw NI; }
  }

  /// <summary>An editor pane or a docked plug-in form; Data and GetSelection serve the result grid.</summary>
  public class HostPane : IPane
  {
    static Exception NI { get { return new NotImplementedException(); } }
    readonly Control control;

    public HostPane(Control control) { this.control = control; }

    /// <summary>
    /// Caption is the wrapped control's Text, such as a docked form's title.
    /// </summary>
    public string Caption { get { return control.Text; } }
    public IntPtr Handle { get { return control.Handle; } }
    /// <summary>
    /// Data and GetSelection cast the control to DataGridView, so they work only on a pane over the
    /// grid, not on a pane FindPane made for a form.
    /// </summary>
    public ITable Data { get { return new HostTable((DataGridView)control); } }
    public void Activate() { control.FindForm().Activate(); }

    public void GetSelection(out int left, out int top, out int right, out int bottom)
    {
      var cells = ((DataGridView)control).SelectedCells.Cast<DataGridViewCell>().ToList();
      // An empty selection gives left = top = 0 and right = bottom = -1, so right - left + 1 is
      // zero columns.
      left = top = 0; right = bottom = -1;
      if (cells.Count == 0) return;
      // The result is the bounding rectangle of the selected cells: cells at (column 1, row 2) and
      // (column 3, row 0) give left 1, right 3, top 0, bottom 2, even when cells inside it are
      // unselected.
      left = cells.Min(c => c.ColumnIndex); right = cells.Max(c => c.ColumnIndex);
      top = cells.Min(c => c.RowIndex); bottom = cells.Max(c => c.RowIndex);
    }

    public PaneDock Dock { get { throw NI; } set { throw NI; } }
    public void Close() { throw NI; }
    public bool ExecCommand(int cmd) { throw NI; }
  }

  public class HostTable : ITable
  {
    static Exception NI { get { return new NotImplementedException(); } }
    readonly DataGridView grid;

    public HostTable(DataGridView grid) { this.grid = grid; }

    /// <summary>
    /// Column comes first, as in the DataGridView indexer; Value is returned as the grid holds it.
    /// </summary>
    public object GetCell(int Col, int Row) { return grid[Col, Row].Value; }
    public int ColCount { get { return grid.ColumnCount; } }
    /// <summary>
    /// MainForm turns off AllowUserToAddRows, so no empty new-row line is counted.
    /// </summary>
    public int RowCount { get { return grid.RowCount; } }

    public string AsString { get { throw NI; } }
    public IColumn GetColumn(int Index) { throw NI; }
    public bool SetCell(int Col, int Row, ref object v) { throw NI; }
    public int AddRow() { throw NI; }
    public bool DeleteRow(int row) { throw NI; }
    public bool Save() { throw NI; }
  }

  public class HostConnection : IConnection
  {
    static Exception NI { get { return new NotImplementedException(); } }

    /// <summary>
    /// Only the database type and the server version given here are served; MainForm passes 13
    /// &lt;&lt; 16.
    /// </summary>
    public HostConnection(DbType dbType, uint serverVsn) { DBType = dbType; ServerVsn = serverVsn; }

    public DbType DBType { get; private set; }
    public uint ServerVsn { get; private set; }

    public DcType DCType { get { throw NI; } }
    public ITable GetDataTable(int Index) { throw NI; }
    public int DataTableCount { get { throw NI; } }
    public string LastError { get { throw NI; } }
    public bool Execute(string SQL, bool describeOnly) { throw NI; }
    public void ExecuteInTarget(string SQL) { throw NI; }
    public string MakeAlterDDL(string ddl, bool isOraPack) { throw NI; }
    public string FormatName(string Name, bool forceDelims) { throw NI; }
    public string ConnInfo { get { throw NI; } set { throw NI; } }
    public string UserPassword { get { throw NI; } }
    public bool Autonomous { get { throw NI; } set { throw NI; } }
    public IntPtr ExecuteAsync(string sql) { throw NI; }
    public int GetExecStatus(IntPtr threadID) { throw NI; }
    public void CloseThread(IntPtr threadID, bool forceCancel) { throw NI; }
    public string GetThreadMsg(IntPtr threadID, ref int msgType) { throw NI; }
  }

  /// <summary>The context a plug-in runs in: the result grid, named by its window handle.</summary>
  public class HostContext : IContextInfo
  {
    static Exception NI { get { return new NotImplementedException(); } }
    readonly Control grid;

    public HostContext(Control grid) { this.grid = grid; }

    /// <summary>
    /// The grid's window handle serves as the ID; reading Handle creates the window if it does not
    /// exist yet.
    /// </summary>
    public long ObjectID { get { return (long)grid.Handle; } }

    public string DBName { get { throw NI; } }
    public string SchemaName { get { throw NI; } }
    public string ObjectName { get { throw NI; } }
    public string SubName { get { throw NI; } }
    public string ObjType { get { throw NI; } }
    public bool IsCreate { get { throw NI; } set { throw NI; } }
  }
}
