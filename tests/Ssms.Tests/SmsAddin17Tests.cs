using System;
using System.Collections;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DteStandIn;
using Microsoft.SqlServer.Management.UI.Grid;
using Microsoft.SqlServer.Management.UI.VSIntegration.Editors;
using SsmsHost;
using SytaFen;
using SytaFen.Dbm;
using Xunit;

namespace Ssms.Tests
{
  // The SSMS 19+ add-in (018) as the SSMS host example runs it: SSMS connects SmsAddinWPF at start
  // (once per process, as SSMS_IDE keeps its state), the native core stand-in fills the menus
  // through CSmsAddin17 and receives what the clicks and the document manager hand it.
  public class SmsAddin17Tests : SsmsAddInTests
  {
    static Core core;

    static SmsAddin17Tests()
    {
      Start(() =>
      {
        host = new SsmsHost.Ssms("2012");
        host.LoadAddIn("SytaFen.SmsAddin17", "SytaFen.SmsAddinWPF");
        core = Core.Start(typeof(CSmsAddin17).Assembly, (IntPtr)77);
        Product = host.Bars.Find("MenuBar").Controls.List[4].Caption;
        OpenOrders();
      });
    }

    // SSMS 19+ connects the COM add-in: it finds ServiceCache, loads the Object Explorer add-in of
    // the DTE's tier (2012 here: the one built) and hands the document manager to the core. The
    // VS package is not loaded.
    [Fact]
    public void StartsAsComAddIn()
    {
      Assert.Contains(started, l => l.StartsWith("DocumentManagerEntry cmd=0 ") && l.EndsWith(" kept=1"));
      Assert.Contains("CbtHookInit", started);
      ToolStripMenuItem product = (ToolStripMenuItem)((ContextMenuStrip)host.ContextMenu("Server[@Name='localhost']/Database[@Name='db']/Table[@Name='Orders' and @Schema='dbo']")).Items[0];
      Assert.NotEmpty(product.DropDownItems);
      Assert.Null(SytaFenantPackage.Instance);
    }

    // The core's IBars calls build the product's menu (in the menu bar at position 5, Options and
    // About last), submenu and tool bar, and show it in the menu bar or the context menus; clicks
    // post the command to the core's window or open Options.
    [Fact]
    public void CoreMenusAndClicks()
    {
      Bar menuBar = host.Bars.Find("MenuBar");
      Assert.Equal(new[] { "&File", "&Edit", "&View", "&Query", Product, "&Tools" }, menuBar.Controls.List.Take(6).Select(c => c.Caption));
      Assert.Equal(new[] { "Format", "Code", "Options...", "About..." }, menuBar.Find(Product).Popup.Controls.List.Select(c => c.Caption));
      Assert.Equal("Ctrl+K, Ctrl+F", menuBar.Find(Product, "Format").ShortcutText);
      Assert.False(menuBar.Find(Product, "Code", "Uncomment").Enabled);
      Assert.NotNull(host.Bars.Find(Product).Find("Format"));
      core.Call("UpdateMenus", (IntPtr)77, false, true, true);
      Assert.Equal(new[] { false, true }, new[] { "MenuBar", "Sql Editor Context Menu" }.Select(b => host.Bars.Find(b).Find(Product).Visible));
      core.Call("UpdateMenus", (IntPtr)77, true, true, true);
      Click("MenuBar", Product, "Format");
      Click("Sql Editor Context Menu", Product, "Options...");
      Assert.Equal("PostMessage wnd=77 msg=273 wParam=60915 lParam=0", Records("PostMessage").Single());
      Assert.Equal("PrefsShow about=0", Records("PrefsShow").Single());
    }

    // A clearing command (60932) deletes every dynamic item (ID above 65535) of its submenu.
    [Fact]
    public void ClearingCommandDeletesAllDynamicItems()
    {
      core.Call("SetMenuItem", "Clear List", 7001, 2, 60932, 0, 0, IntPtr.Zero);
      core.Call("SetMenuItem", "a.sql", 7001, 3, 70001, 0, 0, IntPtr.Zero);
      core.Call("SetMenuItem", "b.sql", 7001, 4, 70002, 0, 0, IntPtr.Zero);
      Click("MenuBar", Product, "Code", "Clear List");
      Assert.Equal(new[] { "Comment", "Uncomment", "Clear List" }, host.Bars.Find("MenuBar").Find(Product, "Code").Popup.Controls.List.Select(c => c.Caption));
    }

    // Of several bars with one name the last is looked up, as for the SQL editor's context menu,
    // also when it is the last bar of all.
    [Fact]
    public void LastBarOfANameIsFound()
    {
      AssertLastBarFound(core.Bars);
    }

    // The core opens a file, and works on documents through the document manager it was handed.
    [Fact]
    public void CoreOpensFilesAndWorksOnDocuments()
    {
      string file = Path.GetTempFileName();
      File.WriteAllText(file, "select 1");
      ((IFileOperations)core.Bars).OpenFile(file);
      Assert.Equal(file, host.ActiveDocument.FullName);
      IsaDocuments docs = SSMS_IDE.Documents;
      int count = docs.GetCount();
      IsaDocument doc = docs.GetItem(count);
      Assert.Equal(file, doc.GetFileName());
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

    // Without the editor script type the new document comes from the SQL file template, not the
    // document active before.
    [Fact]
    public void NewDocumentWithoutScriptTypeUsesTemplate()
    {
      FieldInfo scriptType = typeof(SSMS_IDE).GetField("EditorsScriptType", BindingFlags.Static | BindingFlags.NonPublic);
      object saved = scriptType.GetValue(null);
      scriptType.SetValue(null, null);
      try
      {
        IsaDocument created = SSMS_IDE.Documents.NewDocument();
        Assert.NotSame(query, host.ActiveDocument);
        Assert.Equal(host.ActiveDocument.Caption, created.GetCaption());
        created.Close();
      }
      finally
      {
        scriptType.SetValue(null, saved);
      }
    }

    // "Find Value..." in the grid's menu opens the find dialog, whose Find selects the next match.
    [Fact]
    public void FindValueSelectsTheMatch()
    {
      BlockOfCells found = FindValue("bob");
      Assert.Equal(new long[] { 2, 2 }, new[] { found.Y, found.X });
    }

    // Without the VS package "Find Column..." opens the columns pane as a tool window; closed, it
    // leaves SSMS_IDE's events as they were.
    [Fact]
    public void FindColumnShowsColumnsPane()
    {
      Func<string, int> handlers = name => ((Delegate)typeof(SSMS_IDE).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))?.GetInvocationList().Length ?? 0;
      int[] before = { handlers("ActiveDocumentChanged"), handlers("DocumentResultsChanged") };
      Click(Grid, Product, "Find Column...");
      GridColumnsPane pane = ColumnsPane();
      Assert.Equal(new[] { "Id int", "Name nvarchar(50)", "Amount decimal(10,2)" }, pane.ColumnInfos.Select(c => c.ColumnName + " " + c.ColumnType));
      pane.Parent.Dispose();
      Assert.Equal(before, new[] { handlers("ActiveDocumentChanged"), handlers("DocumentResultsChanged") });
    }

    // Grid data commands hand the grid to the core; overlapping selected blocks give each row once.
    [Fact]
    public void GridCommandsHandTheGridToTheCore()
    {
      BlockOfCellsCollection selection = new BlockOfCellsCollection();
      selection.Add(new BlockOfCells(1, 1) { Height = 2 });
      selection.Add(new BlockOfCells(0, 2) { Height = 2 });
      grid.SelectedCells = selection;
      Click(Grid, Product, "Copy Selection to New Grid");
      Click(Grid, Product, "Copy Contents to New Grid");
      string[] sent = Records("ExecOECommand");
      Assert.StartsWith("ExecOECommand IGridDataCommand command=1 columns=3 rows=3 name0=\"Id\" type0=\"int\" name1=\"Name\" type1=\"nvarchar(50)\" name2=\"Amount\" type2=\"decimal(10,2)\" cell0.0=\"1\"", sent[0]);
      Assert.EndsWith("cell1.1=\"NULL\" cell1.2=\"7\" cell2.0=\"3\" cell2.1=\"Bob\" cell2.2=\"30.25\"", sent[0]);
      Assert.StartsWith("ExecOECommand IGridDataCommand command=0 columns=3 rows=3 ", sent[1]);
    }

    // The core fetches typed rows: the grid's (a NULL as NULL), and the grid column list's, whose
    // grid number ("document.grid") is text.
    [Fact]
    public void CoreFetchesGridRowsAndColumnList()
    {
      IGridDataCommand data = new GridDataCommand(grid, GridDataCommandID.CopyAll);
      IGridDataCommand columns = new GridColumns();
      Fetch(data, 2, t => t == "int" ? RawStrorage.rsINT32 : t.StartsWith("decimal") ? RawStrorage.rsDECIMALSTR : RawStrorage.rsWCHAR);
      Func<string, RawStrorage> raw = t => t == "int" ? RawStrorage.rsINT32 : t == "bit" ? RawStrorage.rsBIT : RawStrorage.rsWCHAR;
      Fetch(columns, 1, raw);
      Assert.Equal(new[] { "FetchRow count=3 buf0=01000000 buf1=41006e006e00 buf2=31322e35",
                           "FetchRow count=3 buf0=02000000 buf1=NULL buf2=37",
                           "FetchRow count=5 buf0=31002e003100 buf1=01000000 buf2=49006400 buf3=69006e007400 buf4=00" },
                   File.ReadAllLines(log));
      // After a reload, and past the last entry, the list starts again at its first.
      ((GridColumns)columns).LoadGridInfo();
      Fetch(columns, 4, raw);
      string[] rows = File.ReadAllLines(log);
      Assert.Equal(new[] { rows[2], rows[2] }, new[] { rows[3], rows[6] });
    }
  }
}
