/*
 * Hooks the SSMS object explorer so its context menu gets this add-in's items. The constructor
 * fetches the explorer service and reads its non-public Tree property by reflection to reach the
 * TreeView. Each change of that tree's ContextMenuStrip then calls saMenuItem.DefineMenu with
 * oeMenuItem as the item type.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;
using System.Text.RegularExpressions;
using System.ComponentModel.Design;
using System.Collections;
using System.Runtime.InteropServices;
using EnvDTE;
using Microsoft.SqlServer.Management.SqlStudio.Explorer;
using Microsoft.SqlServer.Management.UI.VSIntegration;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;

namespace SytaFen
{
  class SsmsOE
  {
    ObjectExplorerService objectExplorer;
    public SsmsOE()
    {
      try
      {
        objectExplorer = (ObjectExplorerService)ServiceCache.ServiceProvider.GetService(typeof(IObjectExplorerService));
        int numSelected;
        INodeInformation[] nodes;
        objectExplorer.GetSelectedNodes(out numSelected, out nodes);
        PropertyInfo pi = objectExplorer.GetType().GetProperty("Tree",
            BindingFlags.NonPublic | BindingFlags.Instance);
        TreeView tv = (TreeView)pi.GetValue(objectExplorer, new object[] { });

        tv.ContextMenuStripChanged += new EventHandler(_tree_ContextMenuStripChanged);
      }
      catch (Exception e)
      {
        // Any failure, such as the Tree property not being found, is logged and leaves no handler
        // installed.
        saMenuItem.LogError(e, "Install object explorer handlers");
      }
    }
    void _tree_ContextMenuStripChanged(object sender, EventArgs e)
    {
      saMenuItem.DefineMenu(objectExplorer, typeof(oeMenuItem));
    }
  } // SsmsOE
}
