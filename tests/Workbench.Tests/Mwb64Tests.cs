/*
 * Tests MySQLWBAddin64, both as IBars and as IConnectionInfo, on a Workbench-style form that holds
 * a Scintilla editor with its own context menu and a panel that builds its menu on demand. The
 * constructor points SYTAFEN_STUB_LOG at a file and creates the add-in, whose start is logged as
 * CbtHookInit. SetMenuWnd must come first: it attaches the product entry, the static saMenuCtx, to
 * the window's context menu and the form's main menu. SetMenuItem then fills that entry. Dispose
 * clears everything and resets saMenuCtx, so each test starts without an entry.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using MySQL.Forms;
using MySQL.GUI.Workbench;
using SytaFen;
using Xunit;
using MenuItem = MySQL.Base.MenuItem;

// The host as examples/WorkbenchHost builds it: a DbSqlEditor form with its main menu, a Scintilla
// editor and a panel whose context menu comes from its menu manager; the test plays the native core.
public class Mwb64Tests : IDisposable
{
    /// <summary>
    /// Static, so every test of a run appends to one file, which has a unique name.
    /// </summary>
    static readonly string log = Path.Combine(Path.GetTempPath(), "wb-stub-" + Guid.NewGuid().ToString("N") + ".log");
    DbSqlEditor form = new DbSqlEditor("sakila");
    ScintillaControl sci = new ScintillaControl();
    ContextMenuPanel panel = new ContextMenuPanel(new List<MenuItem> { new MenuItem("Copy Row", "copy_row") }, null);
    MySQLWBAddin64 addin;
    IBars bars;

    public Mwb64Tests()
    {
        Environment.SetEnvironmentVariable("SYTAFEN_STUB_LOG", log);
        sci.ContextMenuStrip = new ContextMenuStrip();
        sci.ContextMenuStrip.Items.Add("Undo");
        form.Controls.Add(sci);
        form.Controls.Add(panel);
        // The same object is used through both names: as IBars for menus and as MySQLWBAddin64 for
        // the rest.
        bars = addin = new MySQLWBAddin64();
    }

    public void Dispose()
    {
        // Shows the entries again before Clear, then nulls the static entry that would otherwise
        // pass to the next test.
        bars.UpdateMenus(IntPtr.Zero, true, true, false);
        bars.Clear();
        MySQLWBAddin64.saMenuCtx = null;
        form.Dispose();
    }

    ToolStripItemCollection Entry { get { return MySQLWBAddin64.saMenuCtx.DropDownItems; } }

    /// <summary>
    /// Arguments are text ("\t" splits off the shortcut), parent submenu ID (0 for the top),
    /// position, command ID, state, own submenu ID and bitmap. An empty text gives a separator.
    /// State 8 comes out checked and enabled, and state 1 comes out disabled.
    /// </summary>
    void FillMenu()
    {
        bars.SetMenuItem("Format\tCtrl+Shift+F", 0, 0, 60915, 0, 0, IntPtr.Zero);
        bars.SetMenuItem("", 0, 1, 0, 0, 0, IntPtr.Zero);
        bars.SetMenuItem("Code", 0, 2, 60950, 0, 7001, IntPtr.Zero);
        bars.SetMenuItem("Comment", 7001, 0, 60925, 8, 0, new Bitmap(16, 16).GetHbitmap());
        bars.SetMenuItem("Uncomment", 7001, 1, 60926, 1, 0, IntPtr.Zero);
    }

    [Fact]
    public void ConstructorStartsNativeHook()
    {
        Assert.Contains("CbtHookInit", File.ReadAllText(log));
    }

    [Fact]
    public void SetMenuWndAttachesTopAndEditorEntries()
    {
        // The entry goes first in the editor's menu, followed by a separator. A top entry with the
        // same text goes to index 4 of the main menu, which grows from 6 to 7 items.
        bars.SetMenuWnd(sci.Handle);
        Assert.Same(MySQLWBAddin64.saMenuCtx, sci.ContextMenuStrip.Items[0]);
        Assert.IsType<ToolStripSeparator>(sci.ContextMenuStrip.Items[1]);
        Assert.Equal(MySQLWBAddin64.saMenuCtx.Text, form.MainMenu.Items[4].Text);
        Assert.Equal(7, form.MainMenu.Items.Count);
    }

    [Fact]
    public void EmptyEditorMenuStillGetsTopMenu()
    {
        // Even with no items of the editor's own, the entry and its separator are added, and so is
        // the top menu.
        sci.ContextMenuStrip.Items.Clear();
        bars.SetMenuWnd(sci.Handle);
        Assert.Equal(2, sci.ContextMenuStrip.Items.Count);
        Assert.Equal(7, form.MainMenu.Items.Count);
    }

    [Fact]
    public void SetMenuItemFillsTextShortcutImageStateAndSubmenus()
    {
        bars.SetMenuWnd(sci.Handle);
        FillMenu();
        ToolStripMenuItem format = (ToolStripMenuItem)Entry[0];
        Assert.Equal("Format", format.Text);
        Assert.Equal("Ctrl+Shift+F", format.ShortcutKeyDisplayString);
        Assert.IsType<ToolStripSeparator>(Entry[1]);
        ToolStripMenuItem code = (ToolStripMenuItem)Entry[2];
        // A submenu item's Tag is its submenu ID, 7001, not its command ID, 60950.
        Assert.Equal(7001, code.Tag);
        ToolStripMenuItem comment = (ToolStripMenuItem)code.DropDownItems[0];
        Assert.True(comment.Checked && comment.Enabled && comment.Image != null);
        Assert.False(((ToolStripMenuItem)code.DropDownItems[1]).Enabled);
        Assert.Equal("Format", ((ToolStripMenuItem)form.MainMenu.Items[4]).DropDownItems[0].Text);
    }

    [Fact]
    public void ResendAddsNothingTwiceAnd60931GoesBeforeLastTwo()
    {
        bars.SetMenuWnd(sci.Handle);
        FillMenu();
        // Sending the same items again adds none: Format, the separator and Code stay 3, and Code
        // keeps 2 items.
        FillMenu();
        Assert.Equal(3, Entry.Count);
        Assert.Equal(2, ((ToolStripMenuItem)Entry[2]).DropDownItems.Count);
        // Asked for position 3, command 60931 lands at index 1, ahead of the separator and Code.
        bars.SetMenuItem("Snippets", 0, 3, 60931, 0, 0, IntPtr.Zero);
        Assert.Equal(60931, Entry[1].Tag);
    }

    [Fact]
    public void HostBuiltMenuStartsWithEntry()
    {
        // Each BuildMenu call starts with the entry and a separator before the host's "Copy Row".
        // With the context flag off, only "Copy Row" remains.
        bars.SetMenuWnd(panel.Handle);
        ToolStripItem[] items = panel.BuildMenu();
        Assert.Same(MySQLWBAddin64.saMenuCtx, items[0]);
        Assert.IsType<ToolStripSeparator>(items[1]);
        Assert.Equal("Copy Row", items[2].Text);
        bars.UpdateMenus(IntPtr.Zero, true, false, false);
        Assert.Single(panel.BuildMenu());
    }

    [Fact]
    public void UpdateMenusHidesAndShowsTopMenu()
    {
        bars.SetMenuWnd(sci.Handle);
        bars.UpdateMenus(sci.Handle, false, true, false);
        // Hiding the top entry takes it out of the main menu (7 back to 6), and showing it puts it
        // back at index 4.
        Assert.Equal(6, form.MainMenu.Items.Count);
        bars.UpdateMenus(sci.Handle, true, true, false);
        Assert.Equal(MySQLWBAddin64.saMenuCtx.Text, form.MainMenu.Items[4].Text);
    }

    [Fact]
    public void ClickPostsCommandToMenuWindow()
    {
        bars.SetMenuWnd(sci.Handle);
        FillMenu();
        // Format posts WM_COMMAND 60915 to the editor window. Clicking the Code submenu posts
        // nothing, so 7001 never reaches the log.
        Entry[0].PerformClick();
        Entry[2].PerformClick();
        string rec = File.ReadAllText(log);
        Assert.Contains("PostMessage wnd=" + sci.Handle + " msg=273 wParam=60915 lParam=0", rec);
        Assert.DoesNotContain("7001", rec);
    }

    [Fact]
    public void GetConnInfoGivesActiveSchema()
    {
        string s;
        ((IConnectionInfo)addin).GetConnInfo(sci.Handle, out s);
        // The text is "Schema: " followed by the schema the form was created with.
        Assert.Equal("Schema: sakila", s);
    }

    [Fact]
    public void ClearRestoresHost()
    {
        bars.SetMenuWnd(panel.Handle);
        bars.SetMenuWnd(sci.Handle);
        // One Clear undoes both attachments: the main menu is back to 6 items and the panel builds
        // only its own item.
        bars.Clear();
        Assert.Equal(6, form.MainMenu.Items.Count);
        Assert.Single(panel.BuildMenu());
        // Also when no editor main menu was found.
        using (ContextMenuPanel lone = new ContextMenuPanel(new List<MenuItem> { new MenuItem("Copy Row", "copy_row") }, null))
        {
            bars.SetMenuWnd(lone.Handle);
            bars.Clear();
            Assert.Single(lone.BuildMenu());
        }
    }
}
