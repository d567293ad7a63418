/*
 * Drives Addin against an in-process Office object model. The constructor builds a "Menu Bar" of
 * eight popups and a "Query SQLText" popup bar of three buttons, connects one Addin as Office
 * would, then sends the native core's items through a second instance, core, with SetMenuWnd and
 * SetMenuItem. core is never connected itself; it works on the application that the connected
 * instance stored in the add-in's static fields. Show renders the bars as text for exact
 * comparison, and Recorded captures what the native calls write during one action.
 */
using System;
using System.IO;
using System.Linq;
using Extensibility;
using SytaFen.Mso;
using Xunit;
using Office = Microsoft.Office.Core;

// The add-in keeps the Office application in static fields, so all its tests live in this one class
// (xunit runs them one after another).
public class OfficeAddinTests
{
    /// <summary>
    /// A GUID in the name keeps each run's records separate from earlier runs.
    /// </summary>
    static readonly string log = Path.Combine(Path.GetTempPath(), "office-tests-" + Guid.NewGuid() + ".log");
    static OfficeAddinTests() { Environment.SetEnvironmentVariable("SYTAFEN_STUB_LOG", log); }

    readonly Office.Application app = new Office.Application();
    readonly IBars core = new Addin();
    /// <summary>
    /// Any nonzero value works; the click test sees it in decimal as wnd=16962.
    /// </summary>
    readonly IntPtr wnd = (IntPtr)0x4242;

    // As the host example: Office connects the add-in, then the native core fills its menus.
    public OfficeAddinTests()
    {
        Office.CommandBar top = app.CommandBars.Add("Menu Bar", Office.MsoBarType.msoBarTypeMenuBar);
        foreach (string s in new[] { "File", "Edit", "View", "Insert", "Query", "Tools", "Window", "Help" })
            top.Controls.Add(Office.MsoControlType.msoControlPopup, 1, "", null, false).Caption = s;
        Office.CommandBar ctx = app.CommandBars.Add("Query SQLText", Office.MsoBarType.msoBarTypePopup);
        foreach (string s in new[] { "Cut", "Copy", "Paste" })
            ctx.Controls.Add(Office.MsoControlType.msoControlButton, 1, "", null, false).Caption = s;
        Connect(new Addin());
        core.SetMenuWnd(wnd);
        // Arguments as these calls use them: caption, parent id, position, command id, state, own
        // id and a pointer. Comparing with Show's output, state 8 marks a checked button, state 1
        // a disabled one, an empty caption adds a group line above the next item, and a nonzero
        // own id (7001) makes a submenu whose children name 7001 as their parent.
        core.SetMenuItem("Format", 0, 0, 60915, 0, 0, IntPtr.Zero);
        core.SetMenuItem("", 0, 1, 0, 0, 0, IntPtr.Zero);
        core.SetMenuItem("Code", 0, 2, 60950, 0, 7001, IntPtr.Zero);
        core.SetMenuItem("Comment", 7001, 0, 60925, 8, 0, IntPtr.Zero);
        core.SetMenuItem("Uncomment", 7001, 1, 60926, 1, 0, IntPtr.Zero);
    }

    void Connect(Addin a)
    {
        Array custom = null;
        a.OnConnection(app, ext_ConnectMode.ext_cm_Startup, null, ref custom);
    }

    Office.CommandBar Bar(string name) { return app.CommandBars[name]; }
    /// <summary>
    /// Office collections start at 1. The menu bar ends up with nine controls, so index 8 is the
    /// add-in's popup just before Help; in the context bar the add-in's popup comes first.
    /// </summary>
    Office.CommandBarPopup Top { get { return (Office.CommandBarPopup)Bar("Menu Bar").Controls[8]; } }
    Office.CommandBarPopup Ctx { get { return (Office.CommandBarPopup)Bar("Query SQLText").Controls[1]; } }

    // "|" marks a group line above, "-" a disabled control, "*" a checked button, [..] a submenu.
    static string Show(Office.CommandBar bar)
    {
        // For example, a submenu renders as "|Code[Comment*,Uncomment-]": a group line, then the
        // caption, then its checked and disabled children.
        return string.Join(",", bar.Controls.Cast<Office.CommandBarControl>().Select(c =>
            (c.BeginGroup ? "|" : "") + c.Caption + (c.Enabled ? "" : "-") +
            (c is Office.CommandBarButton && ((Office.CommandBarButton)c).State == Office.MsoButtonState.msoButtonDown ? "*" : "") +
            (c is Office.CommandBarPopup && ((Office.CommandBarPopup)c).Controls.Count > 0
                ? "[" + Show(((Office.CommandBarPopup)c).CommandBar) + "]" : "")));
    }

    static Office.CommandBarButton Button(Office.CommandBarPopup menu, int id)
    {
        // The command id is kept in HelpContextId, so buttons are found by id rather than by
        // caption; 101 and 102 are the two entries that open the preferences.
        return menu.Controls.Cast<Office.CommandBarControl>().OfType<Office.CommandBarButton>().First(b => b.HelpContextId == id);
    }

    // What the native stand-ins record while the action runs.
    static string Recorded(Action action)
    {
        // Only the bytes appended after this point are returned. FileShare.ReadWrite lets the file
        // be read while the native side may still have it open for writing.
        long start = File.Exists(log) ? new FileInfo(log).Length : 0;
        action();
        if (!File.Exists(log)) return "";
        using (var f = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
            f.Seek(start, SeekOrigin.Begin);
            return new StreamReader(f).ReadToEnd();
        }
    }

    [Fact]
    public void ConnectingAtStartupStartsTheNativeHook()
    {
        // Exactly one record, even though the constructor already connected an instance, because
        // only what this connection writes is returned.
        Assert.Equal("CbtHookInit\n", Recorded(() => Connect(new Addin())));
    }

    [Fact]
    public void CoreItemsFillThePopupsInBothBars()
    {
        const string items = "Format,|Code[Comment*,Uncomment-],|Options...,About...";
        // The add-in's own popups carry HelpContextId 0, unlike the items inside them.
        Assert.Equal(0, Top.HelpContextId);
        Assert.Equal(items, Show(Top.CommandBar));
        Assert.Equal(0, Ctx.HelpContextId);
        Assert.Equal(items, Show(Ctx.CommandBar));
        // Cut, the first of the host's own entries, gets a group line that separates it from the
        // add-in's popup.
        Assert.True(Bar("Query SQLText").Controls[2].BeginGroup);

        // The core sends an item again when its state changes: it is updated, not added.
        core.SetMenuItem("Format", 0, 0, 60915, 1, 0, IntPtr.Zero);
        // Only Format's state changes, from 0 to 1, and the menu keeps its length.
        Assert.Equal("Format-,|Code[Comment*,Uncomment-],|Options...,About...", Show(Top.CommandBar));
    }

    [Fact]
    public void WithoutWindowOnlyOptionsAndAboutStayEnabled()
    {
        core.SetMenuWnd(IntPtr.Zero);
        // With no window every core item is disabled, including submenu children, and Comment
        // keeps its check mark; Options... and About... stay enabled.
        Assert.Equal("Format-,|Code-[Comment-*,Uncomment-],|Options...,About...", Show(Top.CommandBar));
    }

    [Fact]
    public void UpdateMenusShowsTheMenuBarAndContextEntriesApart()
    {
        // The second argument controls the menu-bar popup and the third the context popup,
        // independently of each other.
        core.UpdateMenus(wnd, true, false, false);
        Assert.True(Top.Visible);
        Assert.False(Ctx.Visible);
        core.UpdateMenus(wnd, false, true, false);
        Assert.False(Top.Visible);
        Assert.True(Ctx.Visible);
    }

    [Fact]
    public void ClickSendsTheCommandToTheCoreWindowOrOpensPrefs()
    {
        // A core command is posted to the core window with its id as wParam; ids 101 and 102 open
        // the preferences instead, as About when 102, from either bar.
        Assert.Equal("PostMessage wnd=16962 msg=273 wParam=60915 lParam=0\n", Recorded(() => Button(Top, 60915).Execute()));
        Assert.Equal("PrefsShow about=0\n", Recorded(() => Button(Ctx, 101).Execute()));
        Assert.Equal("PrefsShow about=1\n", Recorded(() => Button(Top, 102).Execute()));
    }

    [Fact]
    public void ClearRemovesThePopups()
    {
        core.Clear();
        Assert.Equal("File,Edit,View,Insert,Query,Tools,Window,Help", Show(Bar("Menu Bar")));
        // Clear restores both bars to the host's own controls; Cut's group line stays.
        Assert.Equal("|Cut,Copy,Paste", Show(Bar("Query SQLText")));
    }

    [Fact]
    public void ClearOfAnInstanceWithoutMenusLeavesTheCoresMenus()
    {
        // The instance Office connected has built nothing; its Clear (also run by its finalizer) must
        // not touch the menus the core's instance built.
        var office = new Addin();
        Connect(office);
        office.Clear();
        // Reading Top and Ctx at their indexes still finds the add-in's popups (HelpContextId 0),
        // so the core's menus survived the other instance's Clear.
        Assert.Equal(0, Top.HelpContextId);
        Assert.Equal(0, Ctx.HelpContextId);
    }

    [Fact]
    public void RebuildCommandDropsEveryListedItemOfItsSubmenu()
    {
        // Items with ids above 65535 are a list the core fills; command 38 rebuilds it.
        core.SetMenuItem("Refresh", 7001, 2, 60932, 0, 0, IntPtr.Zero);
        // Ids 70000 to 70002 lie above 65535, so they form the listed part of the Code submenu.
        core.SetMenuItem("one", 7001, 3, 70000, 0, 0, IntPtr.Zero);
        core.SetMenuItem("two", 7001, 4, 70001, 0, 0, IntPtr.Zero);
        core.SetMenuItem("three", 7001, 5, 70002, 0, 0, IntPtr.Zero);
        var code = (Office.CommandBarPopup)Top.Controls[2];
        // Clicking Refresh (60932) drops the three listed items in both bars, while Comment,
        // Uncomment and Refresh, whose ids are lower, remain.
        Recorded(() => Button(code, 60932).Execute());
        Assert.Equal("Comment*,Uncomment-,Refresh", Show(code.CommandBar));
        Assert.Equal("Comment*,Uncomment-,Refresh", Show(((Office.CommandBarPopup)Ctx.Controls[2]).CommandBar));
    }
}
