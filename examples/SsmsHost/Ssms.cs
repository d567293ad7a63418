// Stands in for SQL Server Management Studio: its main window with the menu bar and tool bars
// (its command bars, from DteStandIn), the Object Explorer tree (a tree node's Name is its URN) and
// the query windows, its ServiceCache set up for the version played (2005:
// Microsoft.SqlServer.SqlTools.VSIntegration; else SqlPackageBase and the Object Explorer
// assembly), and its DTE (the EnvDTE calls are answered from the members below through
// DteStandIn.HostObject). The version played gives the DTE's Version and FileName: "2005", "2012",
// or a DTE version as SSMS 19+ reports it (e.g. "17.0", from Ssms.exe).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DteStandIn;
using EnvDTE;
using Microsoft.VisualStudio.CommandBars;

namespace SsmsHost
{
  public class Ssms : IServiceProvider
  {
    public const string ConnectionString = "Data Source=localhost;Initial Catalog=master;Integrated Security=True";
    public readonly Form Window = new Form { Text = "SSMS host", Width = 1000, Height = 650 };
    public readonly TreeView Tree = new TreeView { Dock = DockStyle.Left, Width = 260 };
    public readonly TabControl Queries = new TabControl { Dock = DockStyle.Fill };
    public readonly MenuStrip Menu = new MenuStrip();
    public readonly ToolStrip Tools = new ToolStrip();
    public readonly Bars Bars = new Bars();
    public DteEvents Events { get; } = new DteEvents();
    public readonly object ObjectExplorer;
    public readonly EnvDTE._DTE Dte;
    readonly Type cache;
    readonly Dictionary<string, ToolWindow> toolWindows = new Dictionary<string, ToolWindow>();

    public Ssms(string version)
    {
      bool ssms2005 = version == "2005";
      Window.Controls.Add(Queries);
      Window.Controls.Add(Tree);
      Window.Controls.Add(Tools);
      Window.Controls.Add(Menu);
      Window.MainMenuStrip = Menu;
      Window.FormClosing += delegate (object s, FormClosingEventArgs e) {
        e.Cancel = Events.QueryClose();
        if (!e.Cancel)
          Events.Shutdown();
      };
      TreeNode server = Add(Tree.Nodes, "localhost", "Server[@Name='localhost']");
      server.Tag = ConnectionString;
      Add(server.Nodes, "Databases", server.Name + "/Folder[@Name='Databases']");
      TreeNode db = Add(server.Nodes[0].Nodes, "db", server.Name + "/Database[@Name='db']");
      TreeNode tables = Add(db.Nodes, "Tables", db.Name + "/Folder[@Name='UserTables']");
      TreeNode orders = Add(tables.Nodes, "dbo.Orders", db.Name + "/Table[@Name='Orders' and @Schema='dbo']");
      Add(orders.Nodes, "Id", orders.Name + "/Column[@Name='Id']");
      Add(db.Nodes, "Views", db.Name + "/Folder[@Name='Views']");
      TreeNode procs = Add(db.Nodes, "Stored Procedures", db.Name + "/Folder[@Name='StoredProcedures']");
      Add(procs.Nodes, "dbo.p1", db.Name + "/StoredProcedure[@Name='p1' and @Schema='dbo']");
      Tree.ExpandAll();
      // The Object Explorer is a live window in SSMS before the main window shows (Mono's tree
      // raises selection events only then).
      Tree.Handle.ToString();

      Bars.Define("MenuBar", MsoBarType.msoBarTypeMenuBar, "&File", "&Edit", "&View", "&Query", "&Tools", "&Window", "&Help");
      foreach (string bar in new[] { "SQL Files Editor Context", "Code Window", "Sql Editor Context Menu", "Query SQL Pane" })
        Bars.Define(bar, MsoBarType.msoBarTypePopup, "Cu&t", "&Copy", "&Paste");
      Bars.Define("SQL Results Grid Tab Context", MsoBarType.msoBarTypePopup, "&Copy", "Copy with Headers", "Select &All");

      string package = ssms2005 ? "Microsoft.SqlServer.SqlTools.VSIntegration" : "SqlPackageBase";
      string explorer = ssms2005 ? package : "Microsoft.SqlServer.Management.SqlStudio.Explorer";
      ObjectExplorer = Activator.CreateInstance(Type.GetType("Microsoft.SqlServer.Management.SqlStudio.Explorer.ObjectExplorerService, " + explorer, true), Tree);
      Version = ssms2005 ? "2005.090.5000.00" : version == "2012" ? "2011.110.3000.0" : version;
      FileName = @"C:\Program Files\Microsoft SQL Server Management Studio\Common7\IDE\" + (ssms2005 ? "SqlWb.exe" : "Ssms.exe");
      Dte = HostObject.Wrap<EnvDTE._DTE>(this);
      Shell.Site(Dte);
      cache = Type.GetType("Microsoft.SqlServer.Management.UI.VSIntegration.ServiceCache, " + package, true);
      Register();
    }

    static TreeNode Add(TreeNodeCollection nodes, string text, string urn)
    {
      return nodes.Add(urn, text);
    }

    // Makes this the SSMS the ServiceCache serves (one per process, set at start).
    public void Register()
    {
      cache.GetProperty("ServiceProvider").SetValue(null, this);
      cache.GetProperty("ExtensibilityModel").SetValue(null, Dte);
      cache.GetProperty("VSMonitorSelection").SetValue(null, (Func<object>)(() => ActiveDocument == null ? null : ActiveDocument.Script));
    }

    // Loads an add-in by assembly and type name, as SSMS and the core do, and creates it; a COM
    // add-in is connected as at SSMS start.
    public object LoadAddIn(string assembly, string type)
    {
      object addIn = Activator.CreateInstance(Assembly.Load(assembly).GetType(type, true));
      Extensibility.IDTExtensibility2 com = addIn as Extensibility.IDTExtensibility2;
      if (com != null)
      {
        Array custom = new object[0];
        com.OnConnection(Dte, Extensibility.ext_ConnectMode.ext_cm_Startup, HostObject.Wrap<AddIn>(new AddInInstance(this) { ProgID = type, Object = addIn }), ref custom);
        com.OnStartupComplete(ref custom);
      }
      return addIn;
    }

    public object GetService(Type serviceType)
    {
      return serviceType.IsInstanceOfType(ObjectExplorer) ? ObjectExplorer : null;
    }

    // The context menu a right-click on the node with this URN shows.
    public Component ContextMenu(string urn)
    {
      TreeNode node = Tree.Nodes.Find(urn, true)[0];
      return (Component)ObjectExplorer.GetType().GetMethod("ContextMenuFor").Invoke(ObjectExplorer, new object[] { node });
    }

    // Draws the menu bar and the visible tool bars from the command bars.
    public void ShowBars()
    {
      Bars.Find("MenuBar").Render(Menu.Items);
      Tools.Items.Clear();
      for (int i = 1; i <= Bars.Count; i++)
      {
        Bar bar = (Bar)HostObject.Target(Bars.get_Item(i));
        ToolStripMenuItem items = new ToolStripMenuItem();
        if (bar.Type == MsoBarType.msoBarTypeNormal && bar.Visible)
          bar.Render(items.DropDownItems);
        ToolStripItem[] buttons = new ToolStripItem[items.DropDownItems.Count];
        items.DropDownItems.CopyTo(buttons, 0);
        items.DropDownItems.Clear();
        Tools.Items.AddRange(buttons);
      }
    }

    public QueryWindow OpenQuery(string name, string fullName, string text)
    {
      QueryWindow query = new QueryWindow(this, name, fullName, text);
      // Mono's text box shows its own menu unless it is given none.
      query.Editor.ContextMenu = null;
      query.Editor.ContextMenuStrip = ContextMenuOf("Sql Editor Context Menu");
      Queries.TabPages.Add(query);
      Events.Created(query);
      query.Activate();
      return query;
    }

    // A context menu drawn from the command bar each time it opens.
    public ContextMenuStrip ContextMenuOf(string bar)
    {
      ContextMenuStrip menu = new ContextMenuStrip();
      menu.Items.Add("");
      menu.Opening += delegate { Bars.Find(bar).Render(menu.Items); };
      return menu;
    }

    // DTE, ItemOperations, Documents, Windows
    public string Version { get; private set; }
    public string FileName { get; private set; }
    public object Application { get { return this; } }
    public object ItemOperations { get { return this; } }
    public object Windows { get { return this; } }
    public object Documents { get { return new DocumentList(this); } }
    public object CommandBars { get { return HostObject.Wrap<CommandBars>(Bars); } }
    public object Commands { get; } = new NamedCommands();
    public QueryWindow ActiveDocument { get; internal set; }
    public object MainWindow { get { return new AddInInstance(this); } }

    public QueryWindow NewFile(string item, string name, string viewKind)
    {
      return OpenQuery(name == "" ? "SQLQuery" + (Queries.TabCount + 1) + ".sql" : name, "", "");
    }

    public QueryWindow OpenFile(string fileName, string viewKind)
    {
      return OpenQuery(Path.GetFileName(fileName), fileName, File.ReadAllText(fileName));
    }

    // A tool window holding the control of the given class from the given assembly, docked at
    // the right; one per GUID: a second call gives back the first.
    public ToolWindow CreateToolWindow2(object addIn, string assembly, string progId, string caption, string guidPosition, ref object control)
    {
      ToolWindow shown;
      if (toolWindows.TryGetValue(guidPosition, out shown))
      {
        control = shown.Controls[0];
        return shown;
      }
      Control ctl = (Control)Assembly.LoadFrom(assembly).CreateInstance(progId);
      ctl.Dock = DockStyle.Fill;
      ToolWindow window = new ToolWindow { Dock = DockStyle.Right, Width = 520, Text = caption, Visible = false };
      window.Controls.Add(ctl);
      Window.Controls.Add(window);
      window.BringToFront();
      toolWindows.Add(guidPosition, window);
      control = ctl;
      return window;
    }
  }

  public class ToolWindow : Panel
  {
    public bool IsFloating { get; set; }
  }

  // The add-in's AddIn object and the main window's linked windows.
  public class AddInInstance
  {
    readonly Ssms host;

    public AddInInstance(Ssms host)
    {
      this.host = host;
    }

    public object DTE { get { return host.Dte; } }
    // The connected add-in and its name (the type's).
    public string ProgID { get; set; }
    public object Object { get; set; }
    public object LinkedWindows { get { return this; } }

    public void Add(object window)
    {
    }
  }

  public class DocumentList
  {
    readonly Ssms host;

    public DocumentList(Ssms host)
    {
      this.host = host;
    }

    public int Count { get { return host.Queries.TabCount; } }

    public QueryWindow Item(object index)
    {
      return (QueryWindow)host.Queries.TabPages[Convert.ToInt32(index) - 1];
    }
  }

  // The DTE's event objects (solution, document, window and DTE events).
  public class DteEvents
  {
    public object SolutionEvents { get { return this; } }
    public object DTEEvents { get { return this; } }
    public object get_DocumentEvents(object document) { return this; }
    public object get_WindowEvents(object window) { return this; }

    public event _dispSolutionEvents_QueryCloseSolutionEventHandler QueryCloseSolution;
    public event _dispDTEEvents_OnBeginShutdownEventHandler OnBeginShutdown;
    public event _dispDocumentEvents_DocumentSavedEventHandler DocumentSaved;
    public event _dispWindowEvents_WindowActivatedEventHandler WindowActivated;
    public event _dispWindowEvents_WindowCreatedEventHandler WindowCreated;
    public event _dispWindowEvents_WindowClosingEventHandler WindowClosing;

    // True when a handler cancels.
    public bool QueryClose()
    {
      bool cancel = false;
      if (QueryCloseSolution != null)
        QueryCloseSolution(ref cancel);
      return cancel;
    }

    public void Shutdown()
    {
      if (OnBeginShutdown != null)
        OnBeginShutdown();
    }

    public void Saved(QueryWindow document)
    {
      if (DocumentSaved != null)
        DocumentSaved(HostObject.Wrap<Document>(document));
    }

    public void Activated(QueryWindow got, QueryWindow lost)
    {
      if (WindowActivated != null)
        WindowActivated(HostObject.Wrap<Window>(got), HostObject.Wrap<Window>(lost));
    }

    public void Created(QueryWindow window)
    {
      if (WindowCreated != null)
        WindowCreated(HostObject.Wrap<Window>(window));
    }

    public void Closing(QueryWindow window)
    {
      if (WindowClosing != null)
        WindowClosing(HostObject.Wrap<Window>(window));
    }
  }
}
