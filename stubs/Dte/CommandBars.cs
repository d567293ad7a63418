// Stands in for the host's command bars behind the Microsoft.VisualStudio.CommandBars interfaces
// (CommandBars, CommandBar, CommandBarControls, CommandBarControl/Popup/Button): plain objects,
// answered through HostObject, that a host draws as WinForms menus, context menus and tool strips
// and whose buttons a click runs (raising Click, as the host's COM event does).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.VisualStudio.CommandBars;

namespace DteStandIn
{
  public class Bars
  {
    readonly List<Bar> bars = new List<Bar>();

    // Adds a bar as the host has it at start (menu bar, context menus), with its own entries.
    public Bar Define(string name, MsoBarType type, params string[] entries)
    {
      Bar bar = new Bar(name, type, this);
      bars.Add(bar);
      foreach (string entry in entries)
        bar.Controls.Insert(MsoControlType.msoControlButton, bar.Controls.Count + 1).Caption = entry;
      return bar;
    }

    public int Count { get { return bars.Count; } }

    // By 1-based position or by name; an unknown one is an error, as in the host.
    public CommandBar get_Item(object index)
    {
      Bar bar = index is int ? bars[(int)index - 1] : bars.Find(b => b.Name == (string)index);
      if (bar == null)
        throw new ArgumentException("No command bar " + index);
      return HostObject.Wrap<CommandBar>(bar);
    }

    public CommandBar Add(object name, object position, object menuBar, object temporary)
    {
      return HostObject.Wrap<CommandBar>(Define((string)name, MsoBarType.msoBarTypeNormal));
    }

    public Bar Find(string name)
    {
      return bars.Find(b => b.Name == name);
    }

    internal void Remove(Bar bar)
    {
      bars.Remove(bar);
    }
  }

  public class Bar
  {
    readonly object parent;

    internal Bar(string name, MsoBarType type, object parent)
    {
      Name = name;
      Type = type;
      this.parent = parent;
      Controls = new BarControls(this);
    }

    public string Name { get; private set; }
    public MsoBarType Type { get; private set; }
    public bool Visible { get; set; }
    public BarControls Controls { get; private set; }
    // The host's bars, or the popup control that owns this bar.
    public object Parent { get { return parent is Bars ? parent : HostObject.Wrap<CommandBarControl>(parent); } }

    public void Delete()
    {
      ((Bars)parent).Remove(this);
    }

    // The control reached through these captions, from this bar down through popups (null if none).
    public BarControl Find(params string[] captions)
    {
      BarControl ctl = null;
      Bar bar = this;
      foreach (string caption in captions)
      {
        if (bar == null)
          return null;
        ctl = bar.Controls.List.Find(c => c.Caption == caption);
        bar = ctl == null ? null : ctl.Popup;
      }
      return ctl;
    }

    // Draws the visible controls as menu items; a click runs the button.
    public void Render(ToolStripItemCollection items, bool icons = false)
    {
      items.Clear();
      foreach (BarControl ctl in Controls.List)
      {
        if (!ctl.Visible)
          continue;
        if (ctl.BeginGroup && items.Count > 0)
          items.Add(new ToolStripSeparator());
        ToolStripMenuItem item = new ToolStripMenuItem(ctl.Caption) { Enabled = ctl.Enabled, ShortcutKeyDisplayString = ctl.ShortcutText };
        if (ctl.Popup != null)
        {
          ctl.Popup.Render(item.DropDownItems);
          item.DropDownOpening += delegate { ctl.Popup.Render(item.DropDownItems); };
        }
        else
          item.Click += delegate { ctl.Execute(); };
        items.Add(item);
      }
    }
  }

  public class BarControls : IEnumerable
  {
    readonly Bar bar;
    public readonly List<BarControl> List = new List<BarControl>();

    internal BarControls(Bar bar)
    {
      this.bar = bar;
    }

    public int Count { get { return List.Count; } }

    // 1-based.
    public CommandBarControl get_Item(object index)
    {
      return HostObject.Wrap<CommandBarControl>(List[Convert.ToInt32(index) - 1]);
    }

    // Buttons and popups, inserted before position 'before' (1-based).
    public CommandBarControl Add(object type, object id, object parameter, object before, object temporary)
    {
      return HostObject.Wrap<CommandBarControl>(Insert((MsoControlType)type, before is int ? (int)before : List.Count + 1));
    }

    internal BarControl Insert(MsoControlType type, int before)
    {
      if (before < 1 || before > List.Count + 1)
        throw new ArgumentException("Before " + before);
      BarControl ctl = new BarControl(bar, type == MsoControlType.msoControlPopup);
      List.Insert(before - 1, ctl);
      return ctl;
    }

    // Walks the live collection, as a COM enumerator over it does.
    public IEnumerator GetEnumerator()
    {
      for (int i = 0; i < List.Count; i++)
        yield return HostObject.Wrap<CommandBarControl>(List[i]);
    }
  }

  // A button or a popup (with its own bar).
  public class BarControl
  {
    readonly Bar parent;

    internal BarControl(Bar parent, bool popup)
    {
      this.parent = parent;
      Tag = "";
      Caption = "";
      Enabled = true;
      Visible = true;
      if (popup)
        Popup = new Bar("", MsoBarType.msoBarTypePopup, this);
    }

    public readonly Bar Popup;
    public string Caption { get; set; }
    public string Tag { get; set; }
    public int HelpContextId { get; set; }
    public bool BeginGroup { get; set; }
    public bool Enabled { get; set; }
    public bool Visible { get; set; }
    public string ShortcutText { get; set; }
    public MsoButtonStyle Style { get; set; }
    public MsoButtonState State { get; set; }
    public object Picture { get; set; }
    public object Mask { get; set; }
    public CommandBar Parent { get { return HostObject.Wrap<CommandBar>(parent); } }
    public int Index { get { return parent.Controls.List.IndexOf(this) + 1; } }
    public CommandBar CommandBar { get { return HostObject.Wrap<CommandBar>(Popup); } }
    public BarControls Controls { get { return Popup.Controls; } }

    public event _CommandBarButtonEvents_ClickEventHandler Click;

    public void Delete(object temporary)
    {
      parent.Controls.List.Remove(this);
    }

    // A user's click: the handlers run as the host's COM event calls them, whose failures the host
    // only reports.
    public void Execute()
    {
      bool cancel = false;
      try
      {
        if (Click != null)
          Click(HostObject.Wrap<CommandBarButton>(this), ref cancel);
      }
      catch (Exception e)
      {
        Console.Error.WriteLine("Click on " + Caption + " failed: " + e);
      }
    }
  }
}
