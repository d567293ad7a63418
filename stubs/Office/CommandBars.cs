// Stand-in for the Office primary interop assembly "office" (Microsoft.Office.Core): the command bar
// types and members the Office add-in (006) calls, plus the Office application object that holds
// CommandBars. Office itself can't be had here; the host example and the tests play it.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
    public enum MsoControlType { msoControlButton = 1, msoControlPopup = 10 }
    public enum MsoBarType { msoBarTypeMenuBar = 1, msoBarTypePopup = 2 }
    public enum MsoButtonStyle { msoButtonIconAndCaption = 3 }
    public enum MsoButtonState { msoButtonUp = 0, msoButtonDown = -1 }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    /// <summary>The Office application: only its command bars.</summary>
    public class Application
    {
        public CommandBars CommandBars { get; } = new CommandBars();
    }

    public class CommandBars
    {
        private readonly List<CommandBar> bars = new List<CommandBar>();

        /// <summary>Like Office, an unknown name is an error.</summary>
        public CommandBar this[object index]
        {
            get
            {
                CommandBar bar = bars.Find(b => b.Name == (string)index);
                if (bar == null) throw new ArgumentException("No command bar " + index);
                return bar;
            }
        }

        public CommandBar Add(string name, MsoBarType type)
        {
            var bar = new CommandBar(name, type, this);
            bars.Add(bar);
            return bar;
        }
    }

    public class CommandBar
    {
        internal CommandBar(string name, MsoBarType type, object parent)
        {
            Name = name;
            Type = type;
            Parent = parent;
            Controls = new CommandBarControls(this);
        }

        public string Name { get; private set; }
        public MsoBarType Type { get; private set; }
        /// <summary>The application's CommandBars, or the popup control that owns this bar.</summary>
        public object Parent { get; private set; }
        public CommandBarControls Controls { get; private set; }
    }

    public class CommandBarControls : IEnumerable
    {
        private readonly CommandBar bar;
        internal readonly List<CommandBarControl> list = new List<CommandBarControl>();

        internal CommandBarControls(CommandBar bar) { this.bar = bar; }

        public int Count { get { return list.Count; } }

        /// <summary>1-based, as in Office.</summary>
        public CommandBarControl this[object index] { get { return list[(int)index - 1]; } }

        /// <summary>Inserts before position Before (1-based; missing = at the end). Only buttons and popups.</summary>
        public CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary)
        {
            int pos = Before == null ? list.Count + 1 : (int)Before;
            if (pos < 1 || pos > list.Count + 1) throw new ArgumentException("Before " + pos);
            CommandBarControl ctl = (MsoControlType)Type == MsoControlType.msoControlPopup
                ? new CommandBarPopup(bar) : (CommandBarControl)new CommandBarButton(bar);
            list.Insert(pos - 1, ctl);
            return ctl;
        }

        /// <summary>Walks the live collection by index, as a COM enumerator over it does.</summary>
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < list.Count; i++) yield return list[i];
        }
    }

    public class CommandBarControl
    {
        internal CommandBarControl(CommandBar parent)
        {
            Parent = parent;
            Enabled = true;
            Visible = true;
        }

        public CommandBar Parent { get; private set; }
        public string Caption { get; set; }
        public int HelpContextId { get; set; }
        public bool BeginGroup { get; set; }
        public bool Enabled { get; set; }
        public bool Visible { get; set; }
        public int Index { get { return Parent.Controls.list.IndexOf(this) + 1; } }

        public void Delete(object Temporary) { Parent.Controls.list.Remove(this); }

        /// <summary>Runs the control as a user's click does.</summary>
        public virtual void Execute() { }
    }

    public class CommandBarPopup : CommandBarControl
    {
        internal CommandBarPopup(CommandBar parent) : base(parent)
        {
            CommandBar = new CommandBar("", MsoBarType.msoBarTypePopup, this);
        }

        public CommandBar CommandBar { get; private set; }
        public CommandBarControls Controls { get { return CommandBar.Controls; } }
    }

    public class CommandBarButton : CommandBarControl
    {
        internal CommandBarButton(CommandBar parent) : base(parent) { }

        public stdole.IPictureDisp Picture { get; set; }
        public stdole.IPictureDisp Mask { get; set; }
        public MsoButtonStyle Style { get; set; }
        public MsoButtonState State { get; set; }

        public event _CommandBarButtonEvents_ClickEventHandler Click;

        public override void Execute()
        {
            bool cancel = false;
            if (Click != null) Click(this, ref cancel);
        }
    }
}
