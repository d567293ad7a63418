using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DteStandIn;
using EnvDTE;
using Microsoft.SqlServer.Management.UI.Grid;
using Microsoft.SqlServer.Management.UI.VSIntegration.Editors;
using SsmsHost;
using SytaFen;
using SytaFen.Dbm;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SsmsClassic.Tests
{
  // The classic SSMS add-in (002) as the SSMS host example runs it: SSMS connects CSmsAddin at start
  // (once per process, as SSMS_IDE keeps its state), the core creates its own CSmsAddin for IBars
  // and receives what the clicks, the grid commands and the document manager hand it.
  public class SmsAddinTests : SsmsAddInTests
  {
    static object addIn;
    static IBars bars;

    static SmsAddinTests()
    {
      Start(() =>
      {
        host = new SsmsHost.Ssms("2012");
        addIn = host.LoadAddIn("SytaFen.SmsAddin", "SytaFen.CSmsAddin");
        OpenOrders();
        // The core creates its IBars object and sends the tool bar before the menus.
        bars = new CSmsAddin();
        IntPtr icon = new Bitmap(16, 16).GetHbitmap();
        bars.SetMenuWnd((IntPtr)77);
        bars.SetToolbarItem("Format", 60915, 0, icon);
        bars.SetMenuItem("Format\tCtrl+K, Ctrl+F", 0, 0, 60915, 0, 0, icon);
        bars.SetMenuItem("Code", 0, 1, 60950, 0, 7001, IntPtr.Zero);
        bars.SetMenuItem("Comment", 7001, 0, 60925, 1, 0, IntPtr.Zero);
        bars.UpdateMenus((IntPtr)77, true, true, true);
        Product = host.Bars.Find("MenuBar").Controls.List[4].Caption;
      });
    }

    // SSMS connects the add-in: it finds ServiceCache, loads the Object Explorer add-in of the DTE's
    // tier (SytaFen.Ssms2012), hands the document manager to the core and starts the core's hook.
    [Fact]
    public void StartsInSsms()
    {
      Assert.Contains(started, l => l.StartsWith("DocumentManagerEntry cmd=0 ") && l.EndsWith(" kept=1"));
      Assert.Contains("CbtHookInit", started);
      ToolStripMenuItem product = (ToolStripMenuItem)((ContextMenuStrip)host.ContextMenu("Server[@Name='localhost']/Database[@Name='db']/Table[@Name='Orders' and @Schema='dbo']")).Items[0];
      Assert.NotEmpty(product.DropDownItems);
    }

    // The core's IBars calls build the product's menu (menu bar position 5, Options and About last),
    // submenu and tool bar (sent first: an icon button); clicks post the command to the core's
    // window, About opens the core's dialog.
    [Fact]
    public void CoreMenusAndClicks()
    {
      Bar menuBar = host.Bars.Find("MenuBar");
      Assert.Equal(new[] { "Format", "Code", "Options...", "About..." }, menuBar.Find(Product).Popup.Controls.List.Select(c => c.Caption));
      Assert.Equal("Ctrl+K, Ctrl+F", menuBar.Find(Product, "Format").ShortcutText);
      Assert.False(menuBar.Find(Product, "Code", "Comment").Enabled);
      bars.UpdateMenus((IntPtr)77, false, true, true);
      Assert.Equal(new[] { false, true }, new[] { "MenuBar", "Sql Editor Context Menu" }.Select(b => host.Bars.Find(b).Find(Product).Visible));
      bars.UpdateMenus((IntPtr)77, true, true, true);
      host.Bars.Find(Product).Controls.List.Single().Execute();
      Click("MenuBar", Product, "Options...");
      Click("Sql Editor Context Menu", Product, "About...");
      Assert.Equal(new[] { "PostMessage wnd=77 msg=273 wParam=60915 lParam=0", "PostMessage wnd=77 msg=273 wParam=61039 lParam=0" }, Records("PostMessage"));
      Assert.Equal("PrefsShow about=1", Records("PrefsShow").Single());
    }

    // In an SSMS without the results grid's context menu the core's menus are built all the same.
    [Fact]
    public void MenusWithoutTheGridMenu()
    {
      SsmsHost.Ssms other = new SsmsHost.Ssms("2012");
      other.Bars.Find(Grid).Delete();
      try
      {
        other.LoadAddIn("SytaFen.SmsAddin", "SytaFen.CSmsAddin");
        ((IBars)new CSmsAddin()).SetMenuItem("Format", 0, 0, 60915, 0, 0, IntPtr.Zero);
        Assert.NotNull(other.Bars.Find("MenuBar").Find(Product, "Format"));
      }
      finally
      {
        host.LoadAddIn("SytaFen.SmsAddin", "SytaFen.CSmsAddin");
      }
    }

    // A DTE version shorter than a year ("9.0") loads no Object Explorer add-in, and the start
    // goes on: the document manager is handed to the core.
    [Fact]
    public void StartsWithAShortVersion()
    {
      FieldInfo[] state = typeof(SSMS_IDE).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
      object[] kept = state.Select(f => f.GetValue(null)).ToArray();
      SSMS_IDE.dte = null;
      try
      {
        SSMS_IDE.Init(new SsmsHost.Ssms("9.0").Dte);
        Assert.EndsWith(" kept=1", Records("DocumentManagerEntry").Single());
      }
      finally
      {
        for (int i = 0; i < state.Length; i++)
          state[i].SetValue(null, kept[i]);
      }
    }

    // The core opens a file and works on documents through the document manager it was handed.
    [Fact]
    public void CoreOpensFilesAndWorksOnDocuments()
    {
      string file = Path.GetTempFileName();
      File.WriteAllText(file, "select 1");
      ((IFileOperations)bars).OpenFile(file);
      Assert.Equal(file, host.ActiveDocument.FullName);
      IsaDocuments docs = SSMS_IDE.Documents;
      int count = docs.GetCount();
      IsaDocument doc = docs.GetItem(count);
      Assert.Equal("select 1", doc.GetText());
      doc.SetText("select 2");
      doc.Save();
      Assert.Equal("select 2", File.ReadAllText(file));
      Assert.Equal("DocumentManagerEntry cmd=2 par=" + count, Records("DocumentManagerEntry").Single());
      IsaDocument created = docs.NewDocument();
      Assert.Equal(count + 1, docs.GetCount());
      Assert.Equal(host.ActiveDocument.Caption, created.GetCaption());
      created.Close();
      doc.Close();
      File.Delete(file);
    }

    // "Find Value..." in the grid's menu runs the add-in's named command: the find dialog, whose
    // Find selects the next match.
    [Fact]
    public void FindValueSelectsTheMatch()
    {
      BlockOfCells found = FindValue("bob");
      Assert.Equal(new long[] { 2, 2 }, new[] { found.Y, found.X });
    }

    static GridColumnsPane OpenColumnsPane()
    {
      Click(Grid, Product, "Columns...");
      return ColumnsPane();
    }

    // "Columns..." opens the columns pane as a tool window, listing the active document's columns.
    // Closing a tool window hides it, as in SSMS.
    [Fact]
    public void ColumnsShowsColumnsPane()
    {
      GridColumnsPane pane = OpenColumnsPane();
      Assert.Equal(new[] { "Id int", "Name nvarchar(50)", "Amount decimal(10,2)" }, pane.ColumnInfos.Select(c => c.ColumnName + " " + c.ColumnType));
      pane.Parent.Hide();
    }

    // The pane filters by "Contains" and by "Regular expression" as chosen.
    [Fact]
    public void ColumnsPaneFilterMethods()
    {
      GridColumnsPane pane = OpenColumnsPane();
      BindingSource list = (BindingSource)((DataGridView)pane.Controls.Find("columnsGrid", true)[0]).DataSource;
      pane.Controls.Find("edFilter", true)[0].Text = "m";
      ((RadioButton)pane.Controls.Find("rbContains", true)[0]).Checked = true;
      Assert.Equal(new[] { "Name", "Amount" }, list.Cast<ColumnInfo>().Select(c => c.ColumnName));
      pane.Controls.Find("edFilter", true)[0].Text = "^.d$";
      ((RadioButton)pane.Controls.Find("rbRegularExpr", true)[0]).Checked = true;
      Assert.Equal(new[] { "Id" }, list.Cast<ColumnInfo>().Select(c => c.ColumnName));
      pane.Parent.Hide();
    }

    // Grid data commands hand the grid to the core: the selected rows, or all of it.
    [Fact]
    public void GridCommandsHandTheGridToTheCore()
    {
      BlockOfCellsCollection selection = new BlockOfCellsCollection();
      selection.Add(new BlockOfCells(1, 2) { Height = 2 });
      grid.SelectedCells = selection;
      Click(Grid, Product, "Copy Selection to New Grid");
      Click(Grid, Product, "Copy Contents to New Grid");
      string[] sent = Records("ExecOECommand");
      Assert.Equal("ExecOECommand IGridDataCommand command=1 columns=3 rows=2 name0=\"Id\" type0=\"int\" name1=\"Name\" type1=\"nvarchar(50)\" name2=\"Amount\" type2=\"decimal(10,2)\" "
        + "cell0.0=\"2\" cell0.1=\"NULL\" cell0.2=\"7\" cell1.0=\"3\" cell1.1=\"Bob\" cell1.2=\"30.25\"", sent[0]);
      Assert.StartsWith("ExecOECommand IGridDataCommand command=0 columns=3 rows=3 ", sent[1]);
      IGridDataCommand data = new GridDataCommand(grid, GridDataCommandID.CopyAll);
      Fetch(data, 2, t => t == "int" ? RawStrorage.rsINT32 : t.StartsWith("decimal") ? RawStrorage.rsDECIMALSTR : RawStrorage.rsWCHAR);
      Assert.Equal(new[] { "FetchRow count=3 buf0=01000000 buf1=41006e006e00 buf2=31322e35", "FetchRow count=3 buf0=02000000 buf1=NULL buf2=37" },
        Records("FetchRow"));
      // Overlapping selections: every row once, from the first.
      selection.Add(new BlockOfCells(0, 2) { Height = 2 });
      grid.SelectedCells = selection;
      Assert.Equal(3, new GridDataCommand(grid, GridDataCommandID.CopySelectedRows).RowsCount());
    }

    // The core asks for the grid column list (a command no menu entry has) and fetches its rows:
    // the grid number ("document.grid") is text.
    [Fact]
    public void CoreGetsTheColumnList()
    {
      object none = null;
      bool handled = false;
      ((IDTCommandTarget)addIn).Exec("SytaFen.CSmsAddin.GridCopyColumns", vsCommandExecOption.vsCommandExecOptionDoDefault, ref none, ref none, ref handled);
      Assert.StartsWith("ExecOECommand IGridDataCommand command=0 columns=5 rows=3 name0=", Records("ExecOECommand").Single());
      Func<string, RawStrorage> raw = t => t == "int" ? RawStrorage.rsINT32 : t == "bit" ? RawStrorage.rsBIT : RawStrorage.rsWCHAR;
      GridColumns list = new GridColumns();
      Fetch(list, 1, raw);
      Assert.Equal("FetchRow count=5 buf0=31002e003100 buf1=01000000 buf2=49006400 buf3=69006e007400 buf4=00", Records("FetchRow").Single());
      // After a reload, and past the last row, the rows start again at the first.
      list.LoadGridInfo();
      Fetch(list, 4, raw);
      string[] rows = Records("FetchRow");
      Assert.Equal(new[] { rows[0], rows[0] }, new[] { rows[1], rows[4] });
    }

    // The core's IDbManager takes the query editor's own connection (SQLite here), connecting the
    // editor when its connection is closed, and runs a query again through the editor when the
    // connection dropped. A window outside an editor gives no connection.
    [Fact]
    public void SqlClientTakesTheEditorsConnection()
    {
      string file = Path.GetTempFileName();
      IDbConnection db = DbProviderFactories.GetFactory("Mono.Data.Sqlite").CreateConnection();
      db.ConnectionString = "Data Source=" + file;
      query.Script.Connection = db;
      CSqlClient client = new CSqlClient();
      Assert.Equal(0, client.SetConn((int)host.Tree.Handle, IntPtr.Zero, 0));
      Assert.Equal((int)(DBM_OPTION.CALL_CONNECT | (DBM_OPTION)DBM_RESULT.CONN_INTERCEPTED), client.SetConn((int)query.Editor.Handle, IntPtr.Zero, 0));
      Assert.Equal(ConnectionState.Open, db.State);
      db.Close();
      Assert.True(client.Prepare("select 41 + 1", 0));
      Assert.Equal(1, client.Execute());
      IntPtr fo = FetchObjNew(new[] { (int)RawStrorage.rsINT64 }, 1);
      client.FetchRow(fo);
      FetchObjRecord(fo);
      Marshal.Release(fo);
      Assert.Equal("FetchRow count=1 buf0=2a00000000000000", Records("FetchRow").Single());
      client.FreeReader(0);
      db.Close();
      File.Delete(file);
    }
  }
}
