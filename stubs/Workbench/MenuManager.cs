// Stand-in for MySQL Workbench's MySQL.Utilities.MenuManager and MySQL.Base.MenuItem (Workbench's
// own assemblies, not to be had): builds WinForms menu entries from the host's menu item list.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MySQL.Base {
    public class MenuItem {
        public string Caption;
        public string Name;

        // An empty caption is a separator.
        public MenuItem(string caption, string name) {
            Caption = caption;
            Name = name;
        }
    }
}

namespace MySQL.Utilities {
    public class MenuManager {
        public virtual ToolStripItem[] buildMenu(List<MySQL.Base.MenuItem> menuItems, EventHandler handler) {
            List<ToolStripItem> result = new List<ToolStripItem>();
            foreach (MySQL.Base.MenuItem item in menuItems) {
                if (item.Caption == "") {
                    result.Add(new ToolStripSeparator());
                    continue;
                }
                ToolStripMenuItem mi = new ToolStripMenuItem(item.Caption);
                mi.Name = item.Name;
                mi.Tag = item;
                mi.Click += handler;
                result.Add(mi);
            }
            return result.ToArray();
        }
    }
}
