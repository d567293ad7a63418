/*
 * Runs a MainForm host over the plugins folder beside the test binaries, with a properties file in
 * a temporary folder that each test gets afresh. WithHost builds and shows a host around a test
 * body and closes it even when the body throws. Plugin turns a plug-in name into its index, and
 * Find digs a typed control out of a docked pane. The tests cover the listed plug-in properties,
 * the NSLookup pane fed from selected grid cells, and the SQL Preprocessor's defines: saving them
 * and rewriting SQL with them.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PluginHost;
using Xunit;

// The plug-ins' panes are WinForms windows and kept in statics: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PluginTests : IDisposable
{
    static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
    /// <summary>
    /// Named by a GUID in its 32-digit form without hyphens, so every test instance gets a folder
    /// of its own.
    /// </summary>
    readonly string temp = Path.Combine(Path.GetTempPath(), "plugins-" + Guid.NewGuid().ToString("N"));
    readonly string props;

    public PluginTests()
    {
        Directory.CreateDirectory(temp);
        props = Path.Combine(temp, "host.props");
    }

    public void Dispose()
    {
        Directory.Delete(temp, true);
    }

    // Starts the host as the program does and closes it (and the plug-ins' panes) afterwards.
    void WithHost(Action<MainForm> job)
    {
        // Plug-ins come from Dir's plugins folder and settings from props, so a second host in one
        // test sees what the first saved.
        var host = new MainForm(Path.Combine(Dir, "plugins"), props);
        host.Show();
        try { job(host); }
        finally { host.Close(); }
    }

    static int Plugin(MainForm host, string name)
    {
        // Single fails the test when no plug-in, or more than one, carries the name; GetPluginProp
        // and RunPlugin take the index.
        return Enumerable.Range(0, host.Mng.GetPluginCount()).Single(i => host.Mng.GetPluginProp(i, "Name") == name);
    }

    static T Find<T>(Control c) where T : Control
    {
        // Pre-order search: the control itself if it is a T, else the first match found child by
        // child; null when the tree has none.
        return c as T ?? c.Controls.Cast<Control>().Select(Find<T>).FirstOrDefault(x => x != null);
    }

    [Fact]
    public void ListsPluginsOfFolderWithProperties()
    {
        WithHost(host =>
        {
            Assert.Equal(2, host.Mng.GetPluginCount());
            int ns = Plugin(host, "NSLookUp For Data-Grid");
            Assert.Equal("NSlookup.NSLookup", host.Mng.GetPluginProp(ns, "TypeName"));
            Assert.Equal("1.0", host.Mng.GetPluginProp(ns, "Version"));
            Assert.Equal(Path.Combine(Dir, "plugins", "NSlookup.dll"), host.Mng.GetPluginProp(ns, "AssemblyName"));
            int pp = Plugin(host, "SQL Preprocessor");
            Assert.Equal("1", host.Mng.GetPluginProp(pp, "Active"));
            // An unknown property name yields this text rather than null.
            Assert.Equal("Property Colour not found", host.Mng.GetPluginProp(pp, "Colour"));
        });
    }

    [Fact]
    public void NSLookupResolvesSelectedCellsIntoPaneThatClears()
    {
        WithHost(host =>
        {
            host.Grid.Rows.Add("localhost", "127.0.0.1");
            host.Grid.Rows.Add("no-such-host.invalid", "x");
            host.Grid.ClearSelection();
            host.Grid[0, 0].Selected = true;
            host.Grid[1, 0].Selected = true;
            host.Grid[0, 1].Selected = true;
            // The grid is the editor's only pane (the plug-in's loop used to skip the last one).
            Assert.True(host.RunPlugin(Plugin(host, "NSLookUp For Data-Grid")));

            var text = Find<RichTextBox>(host.Host.Docked.Single());
            Assert.Contains("Host Name : localhost", text.Text);
            Assert.Contains("Address 0 : 127.0.0.1", text.Text);
            Assert.Contains("Address : 127.0.0.1", text.Text);
            Assert.Contains("no-such-host.invalid", text.Text);
            // A cell outside the selection is not looked up.
            Assert.DoesNotContain("Address : x", text.Text);

            // The pane's first context menu entry empties the text box.
            text.ContextMenuStrip.Items[0].PerformClick();
            Assert.Equal("", text.Text);
        });
    }

    [Fact]
    public void NSLookupPaneClosesAndNextRunDocksNewOne()
    {
        WithHost(host =>
        {
            // Only the first cell is filled; a reverse lookup of it should name localhost in the
            // pane docked by the second run.
            host.Grid.Rows.Add("127.0.0.1");
            host.Grid[0, 0].Selected = true;
            int ns = Plugin(host, "NSLookUp For Data-Grid");
            host.RunPlugin(ns);
            // Closing used to recurse through HandleDestroyed until the stack overflowed.
            host.Host.Docked.Single().Close();
            Assert.Empty(host.Host.Docked);
            host.RunPlugin(ns);
            Assert.Contains("Host Name : localhost", Find<RichTextBox>(host.Host.Docked.Single()).Text);
        });
    }

    [Fact]
    public void DefinesPaneIsSavedAndReloaded()
    {
        // One define, ENV as 'prod', in numbered name and value keys under a count.
        File.WriteAllLines(props, new[] { "sqlpreprocessor.count=1", "sqlpreprocessor.name1=ENV", "sqlpreprocessor.value1='prod'" });
        WithHost(host =>
        {
            host.RunPlugin(Plugin(host, "SQL Preprocessor"));
            Assert.Equal("select 'prod'", host.Host.PrepareSQL("select ENV"));
            // Column 1 of row 0 is the value of the first define in the pane's grid.
            Find<DataGridView>(host.Host.Docked.Single())[1, 0].Value = "'test'";
            host.Host.Docked.Single().Close();
            // Closed, the pane no longer rewrites the SQL.
            Assert.Equal("select ENV", host.Host.PrepareSQL("select ENV"));
        });
        // Read after the host closed: the edited value was written back to the file.
        Assert.Contains("sqlpreprocessor.value1='test'", File.ReadAllLines(props));
        WithHost(host =>
        {
            host.RunPlugin(Plugin(host, "SQL Preprocessor"));
            Assert.Equal("select 'test'", host.Host.PrepareSQL("select ENV"));
        });
    }

    /// <summary>
    /// Collapses runs of spaces, CR and LF into one space and trims the ends, e.g. "select
    /// 5+1\n\nselect" becomes "select 5+1 select".
    /// </summary>
    static string Squeeze(string s)
    {
        return string.Join(" ", s.Split(new[] { ' ', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
    }

    [Fact]
    public void PreprocessesSqlBeforeExecution()
    {
        string inc = Path.Combine(temp, "inc.sql");
        File.WriteAllText(inc, "--#define T tab\nselect * from T");
        WithHost(host =>
        {
            host.RunPlugin(Plugin(host, "SQL Preprocessor"));
            // N is 5, so the first branch is taken when dbver('12.0') also holds, ADD(N,1) becomes
            // 5+1, and the included file adds its own define of T.
            host.Editor.Text = "--#define N 5\n--#define ADD(a,b) a+b\n--#if N > 3 and dbver('12.0')\nselect ADD(N,1)\n" +
                "--#elseif N = 2\nselect 2\n--#else\nselect 0\n--#endif\n--#include '" + inc + "'";
            Assert.Equal("select 5+1 select * from tab", Squeeze(host.Execute()));

            host.Editor.Text = "--#bogus\nselect 1";
            Assert.Equal("(execution blocked)", host.Execute());
        });
    }

    [Fact]
    public void PreprocessorFaultsStayMended()
    {
        File.WriteAllLines(props, new[] { "sqlpreprocessor.count=1", "sqlpreprocessor.name1=ENV", "sqlpreprocessor.value1='prod'" });
        WithHost(host =>
        {
            host.RunPlugin(Plugin(host, "SQL Preprocessor"));
            // An empty comment used to throw out of PrepareSQLCode.
            Assert.Equal("--\nselect 1 /**/", host.Host.PrepareSQL("--\nselect 1 /**/"));
            // Directives inside a false branch used to run.
            Assert.Equal("select LEAK", Squeeze(host.Host.PrepareSQL("--#ifdef NOPE\n--#define LEAK 1\n--#endif\nselect LEAK")));
            // A script's redefinition used to change the global define.
            Assert.Equal("select 'test'", Squeeze(host.Host.PrepareSQL("--#define ENV 'test'\nselect ENV")));
            // The script's define did not outlast its call: ENV is 'prod' again.
            Assert.Equal("select 'prod'", host.Host.PrepareSQL("select ENV"));
        });
    }
}
