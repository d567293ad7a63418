// Stands in for SSMS's named commands (the DTE's Commands and Command): an add-in's command, named
// <add-in ProgID>.<name>, shows as a button on the command bars it is added to; a click asks the
// add-in (its IDTCommandTarget) for the command's status and runs the command when enabled.
using System.Collections;
using System.Collections.Generic;
using DteStandIn;
using EnvDTE;
using Microsoft.VisualStudio.CommandBars;

namespace SsmsHost
{
  public class NamedCommands : IEnumerable
  {
    readonly List<NamedCommand> list = new List<NamedCommand>();

    public Command AddNamedCommand(AddIn addIn, string name, string buttonText, string tooltip, bool msoButton, int bitmap, ref object[] contextUIGuids, int disabledFlags)
    {
      NamedCommand cmd = new NamedCommand(this, addIn.ProgID + "." + name, buttonText, (IDTCommandTarget)addIn.Object);
      list.Add(cmd);
      return HostObject.Wrap<Command>(cmd);
    }

    public IEnumerator GetEnumerator()
    {
      foreach (NamedCommand cmd in list.ToArray())
        yield return HostObject.Wrap<Command>(cmd);
    }

    internal void Remove(NamedCommand cmd)
    {
      list.Remove(cmd);
    }
  }

  public class NamedCommand
  {
    readonly NamedCommands commands;
    readonly string caption;
    readonly IDTCommandTarget target;
    readonly List<BarControl> controls = new List<BarControl>();

    internal NamedCommand(NamedCommands commands, string name, string caption, IDTCommandTarget target)
    {
      this.commands = commands;
      Name = name;
      this.caption = caption;
      this.target = target;
    }

    public string Name { get; private set; }

    // A button on the bar at the 1-based position.
    public object AddControl(object owner, int position)
    {
      CommandBarControl ctl = ((Bar)HostObject.Target(owner)).Controls.Add(MsoControlType.msoControlButton, null, null, position, true);
      BarControl button = (BarControl)HostObject.Target(ctl);
      button.Caption = caption;
      button.Click += Run;
      controls.Add(button);
      return ctl;
    }

    // Goes with its buttons.
    public void Delete()
    {
      commands.Remove(this);
      foreach (BarControl button in controls)
        button.Delete(null);
    }

    void Run(CommandBarButton button, ref bool cancel)
    {
      vsCommandStatus status = vsCommandStatus.vsCommandStatusUnsupported;
      object text = null, args = null, result = null;
      bool handled = false;
      target.QueryStatus(Name, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
      if ((status & vsCommandStatus.vsCommandStatusEnabled) != 0)
        target.Exec(Name, vsCommandExecOption.vsCommandExecOptionDoDefault, ref args, ref result, ref handled);
    }
  }
}
