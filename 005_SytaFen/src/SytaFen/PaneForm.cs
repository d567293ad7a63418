using System;
using System.Windows.Forms;

namespace SytaFen
{
  /// <summary>
  /// Base of a plugin's dockable pane: Init docks the form in the host and, when the pane also
  /// implements IsaExtensionEvents, registers it so the host calls it before running SQL.
  /// </summary>
  public class PaneForm : Form
  {
    protected ISytaFenant SytaFenant;

    protected void Init(ISytaFenant sa, PaneDock dock)
    {
      SytaFenant = sa;
      sa.DockForm(Handle, dock, "");
      // PrepareSQLCode is the only event of IsaExtensionEvents, so all flag bits are asked for.
      if (this is IsaExtensionEvents)
        sa.RegisterEvents((IsaExtensionEvents)this, -1);
    }

    protected override void OnHandleDestroyed(EventArgs e)
    {
      if (SytaFenant != null && this is IsaExtensionEvents)
        SytaFenant.UnregisterEvents((IsaExtensionEvents)this);
      base.OnHandleDestroyed(e);
    }
  }
}
