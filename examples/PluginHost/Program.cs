// The plug-in host: does what the native core does for plug-ins. It loads the plug-ins of a folder
// with saPluginMng, lists them in a menu, runs the chosen one with the host's IUnknown, and its
// Execute action passes the editor's SQL through the registered PrepareSQLCode hooks.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SytaFen;

namespace PluginHost
{
  public class MainForm : Form
  {
    public readonly saPluginMng Mng = new saPluginMng();
    public readonly Host Host;
    public readonly TextBox Editor = new TextBox { Multiline = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Both };
    public readonly DataGridView Grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false };
    public readonly TextBox Output = new TextBox { Multiline = true, Dock = DockStyle.Bottom, Height = 90, ReadOnly = true };

    public MainForm(string pluginDir, string propsFile)
    {
      Text = "Plug-in host";
      Width = 700; Height = 500;
      var split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
      split.Panel1.Controls.Add(Editor);
      split.Panel2.Controls.Add(Grid);
      split.Panel2.Controls.Add(Output);
      Controls.Add(split);
      Grid.Columns.Add("Host", "Host");
      Grid.Columns.Add("Address", "Address");

      Host = new Host(Editor, Grid, propsFile, DbType.dbSqlServer, 13 << 16);
      Mng.LoadPlugins(pluginDir);

      var menu = new MenuStrip();
      var plugins = new ToolStripMenuItem("Plug-ins");
      for (int i = 0; i < Mng.GetPluginCount(); i++)
      {
        int idx = i;
        plugins.DropDownItems.Add(Mng.GetPluginProp(i, "Name"), null, (o, a) => RunPlugin(idx));
      }
      menu.Items.Add(plugins);
      menu.Items.Add("Execute", null, (o, a) => Output.Text = Execute());
      Controls.Add(menu);
      MainMenuStrip = menu;
    }

    public bool RunPlugin(int idx)
    {
      IntPtr unk = Marshal.GetIUnknownForObject(Host);
      try { return Mng.ExecutePlugin(idx, unk); }
      finally { Marshal.Release(unk); }
    }

    /// <summary>No database here: the SQL that would be executed is shown instead.</summary>
    public string Execute()
    {
      string sql = Host.PrepareSQL(Editor.Text);
      return sql == "" ? "(execution blocked)" : sql;
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
      foreach (var f in Host.Docked.ToArray()) f.Close();
      base.OnFormClosed(e);
    }

    [STAThread]
    static void Main(string[] args)
    {
      string dir = AppDomain.CurrentDomain.BaseDirectory;
      var form = new MainForm(args.Length > 0 ? Path.GetFullPath(args[0]) : Path.Combine(dir, "plugins"),
        args.Length > 1 ? args[1] : Path.Combine(dir, "PluginHost.props"));
      form.Editor.Text = "--#define N 5\r\n--#if N > 3\r\nselect N\r\n--#else\r\nselect 0\r\n--#endif";
      form.Grid.Rows.Add("localhost", "127.0.0.1");
      form.Grid.Rows.Add("no-such-host.invalid", "");
      Application.Run(form);
    }
  }
}
