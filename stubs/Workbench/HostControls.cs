// Stand-ins for the MySQL Workbench controls the add-in reaches by name: the SQL text editor
// (MySQL.Forms.ScintillaControl), the SQL editor form (a type named "...DbSqlEditor") holding the
// main menu strip and the editor backend, and a panel that builds its context menu through its
// "menuManager" field each time the menu is opened.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MenuItem = MySQL.Base.MenuItem;
using MySQL.Utilities;

namespace MySQL.Forms {
    public class ScintillaControl : Control {
        // As .NET's Control.ToString gives it (Mono's leaves out the text).
        public override string ToString() { return GetType().FullName + ", Text: " + Text; }
    }

    public class ContextMenuPanel : Panel {
        MenuManager menuManager = new MenuManager();
        List<MenuItem> items;
        EventHandler handler;

        public ContextMenuPanel(List<MenuItem> items, EventHandler handler) {
            this.items = items;
            this.handler = handler;
        }

        public ToolStripItem[] BuildMenu() {
            return menuManager.buildMenu(items, handler);
        }

        protected override void OnMouseUp(MouseEventArgs e) {
            base.OnMouseUp(e);
            if (e.Button != MouseButtons.Right) return;
            ContextMenuStrip cms = new ContextMenuStrip();
            ToolStripItem[] built = BuildMenu();
            // An item has one menu: .NET takes it out of the menu holding it; Mono keeps it there
            // and draws it blank in the new one, so do as .NET does.
            foreach (ToolStripItem item in built)
                if (item.Owner != null) item.Owner.Items.Remove(item);
            cms.Items.AddRange(built);
            cms.Show(this, e.Location);
        }
    }
}

namespace MySQL.GUI.Workbench {
    public class SqlEditorBackend {
        string schema;

        public SqlEditorBackend(string schema) {
            this.schema = schema;
        }

        public string active_schema() {
            return schema;
        }
    }

    public class DbSqlEditor : Form {
        public MenuStrip MainMenu = new MenuStrip();

        public SqlEditorBackend Backend { get; private set; }

        public DbSqlEditor(string schema) {
            Backend = new SqlEditorBackend(schema);
            foreach (string s in new string[] { "File", "Edit", "View", "Query", "Database", "Help" })
                MainMenu.Items.Add(s);
            Controls.Add(MainMenu);
            MainMenuStrip = MainMenu;
        }
    }
}
