using System;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DteStandIn;
using Microsoft.SqlServer.Management.UI.Grid;
using Microsoft.SqlServer.Management.UI.VSIntegration.Editors;
using SsmsHost;
using SytaFen;
using Xunit;

namespace Ssms2016.Tests
{
  // The SSMS 2012-18 add-in (017) as the SSMS host example runs it: the native core stand-in starts
  // it through IsaDTEInit.Initialize (the DTE from the Shell's global service provider, which the
  // host sets as VS does), then fills the menus through CSmsAddin10 and receives what the clicks
  // hand it. SSMS 2012 is played: its Object Explorer tier (SytaFen.Ssms2012) is the one built.
  public class SmsAddin10Tests : SsmsAddInTests
  {
    static Core core;

    static SmsAddin10Tests()
    {
      Start(() =>
      {
        host = new SsmsHost.Ssms("2012");
        core = Core.Start(typeof(CSmsAddin10).Assembly, (IntPtr)77);
        Product = host.Bars.Find("MenuBar").Controls.List[4].Caption;
        query = host.OpenQuery("SQLQuery1.sql", "", "select Id, Name from dbo.Orders");
        grid = query.AddResults(new[] {
            new ResultColumn { Name = "Id", TypeName = "int", Size = 4 },
            new ResultColumn { Name = "Name", TypeName = "nvarchar", Size = 50, AllowDBNull = true } },
          new object[] { new SqlInt32(1), new SqlString("Ann") },
          new object[] { new SqlInt32(2), new SqlString("Bob") });
      });
    }

    // Initialize finds the host's DTE through Package.GetGlobalService and hands it to SSMS_IDE,
    // which starts the hook, loads the Object Explorer add-in and hands the document manager to
    // the core.
    [Fact]
    public void StartsThroughDTEInit()
    {
      Assert.True(new DTEInit().Initialize());
      Assert.Same(host.Dte, SSMS_IDE.dte);
      Assert.Contains(started, l => l.StartsWith("DocumentManagerEntry cmd=0 ") && l.EndsWith(" kept=1"));
      Assert.Contains("CbtHookInit", started);
      ToolStripMenuItem product = (ToolStripMenuItem)((ContextMenuStrip)host.ContextMenu("Server[@Name='localhost']/Database[@Name='db']")).Items[0];
      Assert.NotEmpty(product.DropDownItems);
    }

    // The core's IBars calls build the product's menu (menu bar position 5, Options and About
    // last), submenu and tool bar on the DTE found at start-up; clicks post the command to the
    // core's window or open Options.
    [Fact]
    public void CoreMenusAndClicks()
    {
      Bar menuBar = host.Bars.Find("MenuBar");
      Assert.Equal(new[] { "&File", "&Edit", "&View", "&Query", Product, "&Tools" }, menuBar.Controls.List.Take(6).Select(c => c.Caption));
      Assert.Equal(new[] { "Format", "Code", "Options...", "About..." }, menuBar.Find(Product).Popup.Controls.List.Select(c => c.Caption));
      Assert.False(menuBar.Find(Product, "Code", "Uncomment").Enabled);
      Assert.NotNull(host.Bars.Find(Product).Find("Format"));
      Click("MenuBar", Product, "Format");
      Click("Sql Editor Context Menu", Product, "Options...");
      Assert.Equal("PostMessage wnd=77 msg=273 wParam=60915 lParam=0", Records("PostMessage").Single());
      Assert.Equal("PrefsShow about=0", Records("PrefsShow").Single());
    }

    // Of several bars with one name the last is looked up, as for the SQL editor's context menu,
    // also when it is the last bar of all.
    [Fact]
    public void LastBarOfANameIsFound()
    {
      AssertLastBarFound(core.Bars);
    }

    [Fact]
    public void CoreOpensFile()
    {
      string file = Path.GetTempFileName();
      File.WriteAllText(file, "select 1");
      ((IFileOperations)core.Bars).OpenFile(file);
      Assert.Equal(file, host.ActiveDocument.FullName);
      host.ActiveDocument.Close(EnvDTE.vsSaveChanges.vsSaveChangesNo);
      File.Delete(file);
    }

    // "Find Value..." opens 017's find dialog, whose Find selects the next match.
    [Fact]
    public void FindValueSelectsTheMatch()
    {
      BlockOfCells found = FindValue("bob");
      Assert.Equal(new long[] { 1, 2 }, new[] { found.Y, found.X });
    }

    // Without the VS package "Find Column..." opens the columns pane as a tool window.
    [Fact]
    public void FindColumnShowsColumnsPane()
    {
      Click(Grid, Product, "Find Column...");
      GridColumnsPane pane = ColumnsPane();
      Assert.Equal(new[] { "Id int", "Name nvarchar(50)" }, pane.ColumnInfos.Select(c => c.ColumnName + " " + c.ColumnType));
    }

    [Fact]
    public void GridCommandHandsTheGridToTheCore()
    {
      Click(Grid, Product, "Copy Contents to New Grid");
      Assert.StartsWith("ExecOECommand IGridDataCommand command=0 columns=2 rows=2 name0=\"Id\" type0=\"int\" name1=\"Name\" type1=\"nvarchar(50)\"", Records("ExecOECommand").Single());
    }
  }
}
