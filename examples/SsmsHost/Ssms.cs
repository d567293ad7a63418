// Stands in for SQL Server Management Studio: its main window with the Object Explorer tree (a
// tree node's Name is its URN) and the query windows, its ServiceCache set up for the version
// played (2012: SqlPackageBase and the Object Explorer assembly; 2005:
// Microsoft.SqlServer.SqlTools.VSIntegration), and its DTE (the EnvDTE calls are answered from the
// members below through DteStandIn.HostObject).
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DteStandIn;

namespace SsmsHost
{
  public class Ssms : IServiceProvider
  {
    public const string ConnectionString = "Data Source=localhost;Initial Catalog=master;Integrated Security=True";
    public readonly Form Window = new Form { Text = "SSMS host", Width = 900, Height = 600 };
    public readonly TreeView Tree = new TreeView { Dock = DockStyle.Left, Width = 300 };
    public readonly TabControl Queries = new TabControl { Dock = DockStyle.Fill };
    public readonly object ObjectExplorer;
    public readonly EnvDTE._DTE Dte;

    public Ssms(string version)
    {
      bool ssms2005 = version == "2005";
      Window.Controls.Add(Queries);
      Window.Controls.Add(Tree);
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

      string package = ssms2005 ? "Microsoft.SqlServer.SqlTools.VSIntegration" : "SqlPackageBase";
      string explorer = ssms2005 ? package : "Microsoft.SqlServer.Management.SqlStudio.Explorer";
      ObjectExplorer = Activator.CreateInstance(Type.GetType("Microsoft.SqlServer.Management.SqlStudio.Explorer.ObjectExplorerService, " + explorer, true), Tree);
      Version = ssms2005 ? "2005.090.5000.00" : "2011.110.3000.0";
      Dte = HostObject.Wrap<EnvDTE._DTE>(this);
      Type cache = Type.GetType("Microsoft.SqlServer.Management.UI.VSIntegration.ServiceCache, " + package, true);
      cache.GetProperty("ServiceProvider").SetValue(null, this);
      cache.GetProperty("ExtensibilityModel").SetValue(null, Dte);
    }

    static TreeNode Add(TreeNodeCollection nodes, string text, string urn)
    {
      return nodes.Add(urn, text);
    }

    // Loads an add-in by assembly and type name, as SSMS and the core do, and creates it.
    public object LoadAddIn(string assembly, string type)
    {
      return Activator.CreateInstance(Assembly.Load(assembly).GetType(type, true));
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

    public QueryWindow OpenQuery(string name, string fullName, string text)
    {
      QueryWindow query = new QueryWindow(this, name, fullName);
      query.Editor.Text = text;
      Queries.TabPages.Add(query);
      query.Activate();
      return query;
    }

    // DTE, ItemOperations
    public string Version { get; private set; }
    public object Application { get { return this; } }
    public object ItemOperations { get { return this; } }
    public QueryWindow ActiveDocument { get; internal set; }

    public QueryWindow NewFile(string item, string name, string viewKind)
    {
      return OpenQuery(name == "" ? "SQLQuery" + (Queries.TabCount + 1) + ".sql" : name, "", "");
    }

    public QueryWindow OpenFile(string fileName, string viewKind)
    {
      return OpenQuery(Path.GetFileName(fileName), fileName, File.ReadAllText(fileName));
    }
  }

  // Stands in for an SSMS query window: the editor and result grid, and the members HostObject
  // answers Document, TextDocument, EditPoint and Window calls from.
  public class QueryWindow : TabPage
  {
    readonly Ssms host;
    public readonly TextBox Editor = new TextBox { Multiline = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Both };
    public readonly DataGridView Results = new DataGridView { Dock = DockStyle.Bottom, Height = 150 };

    public QueryWindow(Ssms host, string name, string fullName) : base(name)
    {
      this.host = host;
      FullName = fullName;
      Controls.Add(Editor);
      Controls.Add(Results);
    }

    public string FullName { get; private set; }
    public object Document { get { return this; } }
    public object EndPoint { get { return this; } }

    // Document.Object: the text document.
    public object Object(string modelKind)
    {
      return HostObject.Wrap<EnvDTE.TextDocument>(this);
    }

    public object CreateEditPoint()
    {
      return this;
    }

    // Inserts at the end point, the only point handed out.
    public void Insert(string text)
    {
      Editor.AppendText(text);
    }

    public void Activate()
    {
      host.ActiveDocument = this;
      host.Queries.SelectedTab = this;
    }
  }
}
