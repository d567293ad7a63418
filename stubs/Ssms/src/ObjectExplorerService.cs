// Stands in for SSMS's Object Explorer service (Microsoft.SqlServer.Management.SqlStudio.Explorer;
// built with SSMS2005: part of SSMS 2005's Microsoft.SqlServer.SqlTools.VSIntegration) over the
// host's tree: a tree node's Name is its URN, the server node's Tag its connection string. A
// right-click builds the node's context menu as SSMS does.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;

namespace Microsoft.SqlServer.Management.SqlStudio.Explorer
{
  public class ObjectExplorerService : IObjectExplorerService
#if SSMS2005
    , IObjectExplorerEventProvider
#endif
  {
    readonly TreeView tree;
    readonly Dictionary<TreeNode, NodeInformation> nodes = new Dictionary<TreeNode, NodeInformation>();

    public ObjectExplorerService(TreeView tree)
    {
      this.tree = tree;
#if SSMS2005
      tree.NodeMouseClick += delegate (object s, TreeNodeMouseClickEventArgs e) {
        if (e.Button == MouseButtons.Right)
          ((ContextMenu)ContextMenuFor(e.Node)).Show(tree, e.Location);
      };
      tree.AfterSelect += delegate {
        if (SelectionChanged != null)
          SelectionChanged(this, new NodesChangedEventArgs());
      };
#else
      // The tree shows the ContextMenuStrip it holds on the right button's press, after this.
      tree.MouseDown += delegate (object s, MouseEventArgs e) {
        TreeNode node = tree.GetNodeAt(e.Location);
        if (e.Button == MouseButtons.Right && node != null)
          ContextMenuFor(node);
      };
#endif
    }

#if SSMS2005
    public event NodesChangedEventHandler SelectionChanged;
#endif

    TreeView Tree { get { return tree; } }

    public object GetService(Type serviceType)
    {
      return serviceType.IsInstanceOfType(this) ? this : null;
    }

    public void GetSelectedNodes(out int nodeCount, out INodeInformation[] selected)
    {
      selected = tree.SelectedNode == null ? new INodeInformation[0] : new INodeInformation[] { Node(tree.SelectedNode) };
      nodeCount = selected.Length;
    }

    NodeInformation Node(TreeNode treeNode)
    {
      NodeInformation node;
      if (!nodes.TryGetValue(treeNode, out node))
      {
        TreeNode server = treeNode;
        while (server.Parent != null)
          server = server.Parent;
        node = new NodeInformation(treeNode.Name, (string)server.Tag);
        nodes.Add(treeNode, node);
      }
      return node;
    }

    // Selects the node, hands the tree a new context menu (the 2008+ add-ins hook that change), then
    // adds the items of each Windows Forms menu entry of the node's menu handler, taken from a clone
    // whose Parent is the node.
    public Component ContextMenuFor(TreeNode treeNode)
    {
      tree.SelectedNode = treeNode;
      NodeInformation node = Node(treeNode);
#if SSMS2005
      ContextMenu menu = new ContextMenu();
#else
      ContextMenuStrip menu = new ContextMenuStrip();
      tree.ContextMenuStrip = menu;
#endif
      foreach (HierarchyObject child in node.MenuHandler.Children)
      {
        IWinformsMenuHandler handler = child.Clone() as IWinformsMenuHandler;
        if (handler == null)
          continue;
        ToolsMenuItemBase tool = handler as ToolsMenuItemBase;
        if (tool != null)
          tool.Parent = node;
#if SSMS2005
        menu.MenuItems.AddRange(handler.GetMenuItems());
#else
        menu.Items.AddRange(handler.GetMenuItems());
#endif
      }
      return menu;
    }
  }

  class NodeInformation : INodeInformation
  {
    public readonly MenuHandler MenuHandler = new MenuHandler();

    public NodeInformation(string context, string connectionString)
    {
      Context = context;
      Connection = new UIConnectionInfo(connectionString);
    }

    public string Context { get; private set; }
    public UIConnectionInfo Connection { get; private set; }

    public object GetService(Type serviceType)
    {
      return serviceType == typeof(IMenuHandler) ? MenuHandler : null;
    }
  }

  class MenuHandler : HierarchyObject, IMenuHandler
  {
    public override object Clone()
    {
      return MemberwiseClone();
    }
  }

  public class UIConnectionInfo
  {
    public UIConnectionInfo(string connectionString)
    {
      ConnectionString = connectionString;
    }

    public string ConnectionString { get; private set; }
  }
}
