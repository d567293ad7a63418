// Stands in for SSMS's SqlPackageBase (built with SSMS2005: SSMS 2005's
// Microsoft.SqlServer.SqlTools.VSIntegration): the ServiceCache through which add-ins reach the
// host's services and DTE, and the script factory that opens a new query window and finds the
// active window's document view (the query editor control).
using System;
using EnvDTE;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;

namespace Microsoft.SqlServer.Management.UI.VSIntegration
{
  public static class ServiceCache
  {
    static readonly Editors.ScriptFactory scriptFactory = new Editors.ScriptFactory();

    // Set by the host when it starts.
    public static IServiceProvider ServiceProvider { get; set; }
    public static _DTE ExtensibilityModel { get; set; }
    // The host's selection monitor: answers the active window frame's document view.
    public static Func<object> VSMonitorSelection { get; set; }

    public static Editors.ScriptFactory ScriptFactory { get { return scriptFactory; } }

#if SSMS2005
    public static IObjectExplorerService GetObjectExplorer()
    {
      return (IObjectExplorerService)ServiceProvider.GetService(typeof(IObjectExplorerService));
    }
#endif
  }
}

namespace Microsoft.SqlServer.Management.UI.VSIntegration.Editors
{
  public class ScriptFactory
  {
    // A new, empty query window from the host, which becomes the active document.
    public void CreateNewBlankScript(ScriptType scriptType)
    {
      ServiceCache.ExtensibilityModel.ItemOperations.NewFile(@"General\Sql File", "", Constants.vsViewKindTextView);
    }

    // The document view of the active window frame (null when none is open); no frame is handed out.
    public object GetCurrentlyActiveFrameDocView(object monitorSelection, bool checkDocView, out object frame)
    {
      frame = null;
      return ((Func<object>)monitorSelection)();
    }
  }
}
