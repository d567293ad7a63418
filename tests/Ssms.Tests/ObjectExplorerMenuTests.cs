using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SsmsHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ssms.Tests
{
  // The Object Explorer menus of 010 (SSMS 2012) and 015 (SSMS 2005) as the SSMS host example loads
  // them, with the native core stand-in recording what it is handed.
  public class ObjectExplorerMenuTests : IDisposable
  {
    const string Db = "Server[@Name='localhost']/Database[@Name='db']";
    const string Table = Db + "/Table[@Name='Orders' and @Schema='dbo']";
    const string Proc = Db + "/StoredProcedure[@Name='p1' and @Schema='dbo']";
    const string Tables = Db + "/Folder[@Name='UserTables']";
    const int ShowDdl = 60903, TableData = 60921, ScriptData = 60948, DropObj = 61008, VisDbDoc = 61081;
    readonly string log = Path.GetTempFileName();

    public ObjectExplorerMenuTests()
    {
      Environment.SetEnvironmentVariable("SYTAFEN_STUB_LOG", log);
    }

    public void Dispose()
    {
      File.Delete(log);
    }

    static string AddIn(string version)
    {
      return version == "2005" ? "SytaFen.Ssms2005Ent" : "SytaFen.Ssms2012";
    }

    static SsmsHost.Ssms Start(string version)
    {
      SsmsHost.Ssms host = new SsmsHost.Ssms(version);
      host.LoadAddIn(AddIn(version), "SytaFen.SsmsOE");
      return host;
    }

    // The entries of the add-in's submenu in a node's context menu (separators left out).
    static Component[] Entries(SsmsHost.Ssms host, string urn)
    {
      Component menu = host.ContextMenu(urn);
      ContextMenuStrip strip = menu as ContextMenuStrip;
      IEnumerable<Component> items = strip != null
        ? ((ToolStripMenuItem)strip.Items[0]).DropDownItems.Cast<Component>()
        : ((ContextMenu)menu).MenuItems[0].MenuItems.Cast<Component>();
      return items.Where(i => Tag(i) != null).ToArray();
    }

    static object Tag(Component item)
    {
      return item is ToolStripItem ? ((ToolStripItem)item).Tag : ((MenuItem)item).Tag;
    }

    static int[] Commands(SsmsHost.Ssms host, string urn)
    {
      return Entries(host, urn).Select(i => (int)Tag(i)).ToArray();
    }

    static void Click(SsmsHost.Ssms host, string urn, int command)
    {
      Component item = Entries(host, urn).First(i => command.Equals(Tag(i)));
      if (item is ToolStripItem)
        ((ToolStripItem)item).PerformClick();
      else
        ((MenuItem)item).PerformClick();
    }

    string[] Records(string export)
    {
      return File.ReadAllLines(log).Where(l => l.StartsWith(export + " ")).ToArray();
    }

    [Theory, InlineData("2012"), InlineData("2005")]
    public void SubmenuFitsTheNodeType(string version)
    {
      SsmsHost.Ssms host = Start(version);
      int[] table = Commands(host, Table), proc = Commands(host, Proc), folder = Commands(host, Tables);
      Assert.Equal(new[] { TableData, ScriptData, ShowDdl }, table.Take(3));
      Assert.Contains(DropObj, table);
      Assert.Equal(ShowDdl, proc[0]);
      Assert.DoesNotContain(TableData, proc);
      Assert.Equal(ScriptData, folder[0]);
      Assert.DoesNotContain(VisDbDoc, folder);
    }

    [Theory, InlineData("2012"), InlineData("2005")]
    public void ClickHandsTheNodeToTheCore(string version)
    {
      SsmsHost.Ssms host = Start(version);
      Click(host, Proc, ShowDdl);
      Assert.Equal("ExecOECommand IOECommand command=60903 connection=\"" + SsmsHost.Ssms.ConnectionString
        + "\" name0=\"localhost\" name1=\"db\" name2=\"dbo\" name3=\"p1\" name4=\"\" name5=null", Records("ExecOECommand").Single());
    }

    // What the core does with the IOECommand it is handed: open a query window with text, and a file.
    [Theory, InlineData("2012"), InlineData("2005")]
    public void CoreOpensQueryWindows(string version)
    {
      SsmsHost.Ssms host = Start(version);
      Assembly addIn = Assembly.Load(AddIn(version));
      object command = Activator.CreateInstance(addIn.GetType("SytaFen.OECommand"));
      Type api = addIn.GetType("SytaFen.IOECommand");
      api.GetMethod("ShowText").Invoke(command, new object[] { "select 1", true });
      Assert.Equal("select 1", host.ActiveDocument.Editor.Text);
      Assert.Equal("SendMessage wnd=0 msg=273 wParam=60922 lParam=0", Records("SendMessage").Single());
      string file = Path.GetTempFileName();
      File.WriteAllText(file, "select 2");
      api.GetMethod("ShowFile").Invoke(command, new object[] { file });
      File.Delete(file);
      Assert.Equal(file, host.ActiveDocument.FullName);
      Assert.Equal(new[] { "select 1", "select 2" }, host.Queries.TabPages.Cast<QueryWindow>().Select(q => q.Editor.Text));
    }

    // Mono lays the item out while it is built and while the menu lays out its items: the menu
    // builds, and once shown the submenu stands on top, above a separator. With the standard
    // licence (the stand-in's 1) paid entries say so.
    [Fact]
    public void Ssms2012SubmenuMovesToTheTop()
    {
      SsmsHost.Ssms host = Start("2012");
      host.Window.Show();
      ContextMenuStrip strip = (ContextMenuStrip)host.ContextMenu(Table);
      strip.Items.Add("Refresh");
      strip.Show(host.Tree, 5, 5);
      Application.DoEvents();
      Assert.Equal(new[] { "ToolStripSeparator", "ToolStripMenuItem" }, strip.Items.Cast<ToolStripItem>().Skip(1).Select(i => i.GetType().Name));
      ToolStripItemCollection entries = ((ToolStripMenuItem)strip.Items[0]).DropDownItems;
      Assert.Equal("Quick Data Preview", entries[0].Text);
      Assert.Equal("Generate Test Data... (PRO)", entries[3].Text);
      strip.Close();
      host.Window.Close();
    }

    // Mono lays out the 2005 add-in's owner-drawn entries at the size they measure: whole captions.
    [Fact]
    public void Ssms2005SubmenuFitsItsCaptions()
    {
      MenuItem submenu = ((ContextMenu)Start("2005").ContextMenu(Table)).MenuItems[0];
      object theme = typeof(Control).Assembly.GetType("System.Windows.Forms.ThemeEngine").GetProperty("Current").GetValue(null);
      using (Graphics g = Graphics.FromImage(new Bitmap(1, 1)))
      {
        theme.GetType().GetMethod("CalcPopupMenuSize", BindingFlags.Instance | BindingFlags.Public).Invoke(theme, new object[] { g, submenu });
        int width = (int)typeof(MenuItem).GetProperty("Width", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(submenu.MenuItems[0]);
        Assert.True(width > g.MeasureString("Quick Data Preview", SystemInformation.MenuFont).Width, width.ToString());
      }
    }

    // Folder nodes keep their server and database; a node whose URN does not fit its pattern sends
    // nothing.
    [Fact]
    public void FolderKeepsItsDatabaseAndUnfitNodeSendsNothing()
    {
      SsmsHost.Ssms host = Start("2012");
      Click(host, Tables, ScriptData);
      Assert.EndsWith("name0=\"localhost\" name1=\"db\" name2=\"\" name3=\"\" name4=\"\" name5=\"table\"", Records("ExecOECommand").Single());
      host.Tree.Nodes.Find(Tables, true)[0].Nodes.Add(Db + "/Table[@Name='T']", "T");
      Click(host, Db + "/Table[@Name='T']", TableData);
      Assert.Single(Records("ExecOECommand"));
    }
  }
}
