// Stands in for SSMS's SqlWorkbench.Interfaces (built with SSMS2005: for the same types in SSMS 2005's
// Microsoft.SqlServer.SqlTools.VSIntegration): the Object Explorer interfaces and the script type
// the add-ins use, with only the members they call.
using System;
using System.Collections;
using System.Windows.Forms;

namespace Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer
{
  public interface INodeInformation : IServiceProvider
  {
    string Context { get; }
  }

  public interface IObjectExplorerService : IServiceProvider
  {
    void GetSelectedNodes(out int nodeCount, out INodeInformation[] nodes);
  }

  public interface IMenuHandler
  {
  }

  // A menu entry of a node; children added here are what the host turns into the node's menu.
  public abstract class HierarchyObject : ICloneable
  {
    readonly ArrayList children = new ArrayList();

    public IList Children { get { return children; } }

    public void AddChild(string key, object child)
    {
      children.Add(child);
    }

    public abstract object Clone();
  }

  public abstract class ToolsMenuItemBase : HierarchyObject
  {
    public string Text { get; set; }
    // Set by the host on the clone it builds the menu from: the node the menu is for.
    public INodeInformation Parent { get; set; }
    protected abstract void Invoke();
  }

  public interface IWinformsMenuHandler
  {
#if SSMS2005
    MenuItem[] GetMenuItems();
#else
    ToolStripItem[] GetMenuItems();
#endif
  }

#if SSMS2005
  public delegate void NodesChangedEventHandler(object sender, NodesChangedEventArgs args);

  public class NodesChangedEventArgs : EventArgs
  {
  }

  public interface IObjectExplorerEventProvider
  {
    event NodesChangedEventHandler SelectionChanged;
  }
#endif
}

namespace Microsoft.SqlServer.Management.UI.VSIntegration.Editors
{
  public enum ScriptType
  {
    Sql
  }
}
