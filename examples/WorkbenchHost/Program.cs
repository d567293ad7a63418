// Plays MySQL Workbench and the native core for the Workbench add-in (004): a SQL editor form with
// its main menu, a Scintilla editor with a context menu and a result panel whose context menu comes
// from its menu manager. The core's calls are made as it would make them; clicks on the add-in's
// entries post WM_COMMAND through the native stand-ins (recorded in $SYTAFEN_STUB_LOG).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MySQL.Forms;
using MySQL.GUI.Workbench;
using SytaFen;
using MenuItem = MySQL.Base.MenuItem;

static class Program {
    [STAThread]
    static void Main() {
        DbSqlEditor form = new DbSqlEditor("sakila");
        form.Text = "Workbench SQL editor";
        form.Size = new Size(640, 400);
        ScintillaControl sci = new ScintillaControl();
        sci.Dock = DockStyle.Fill;
        sci.BackColor = Color.White;
        sci.ContextMenuStrip = new ContextMenuStrip();
        sci.ContextMenuStrip.Items.AddRange(new ToolStripItem[] {
            new ToolStripMenuItem("Undo"), new ToolStripMenuItem("Cut"), new ToolStripMenuItem("Copy"), new ToolStripMenuItem("Paste") });
        List<MenuItem> gridMenu = new List<MenuItem> { new MenuItem("Copy Row", "copy_row"), new MenuItem("", "sep"), new MenuItem("Refresh", "refresh") };
        ContextMenuPanel results = new ContextMenuPanel(gridMenu, (s, e) => Console.WriteLine("host command " + ((ToolStripItem)s).Name));
        results.Dock = DockStyle.Bottom;
        results.BackColor = Color.LightGray;
        form.Controls.Add(sci);
        form.Controls.Add(results);
        form.Controls.SetChildIndex(form.MainMenu, form.Controls.Count - 1);
        form.CreateControl();

        // The native core: the add-in object, the windows it watches, the items of its menu.
        MySQLWBAddin64 addin = new MySQLWBAddin64();
        IBars bars = addin;
        bars.SetMenuWnd(results.Handle);
        bars.SetMenuWnd(sci.Handle);
        Bitmap bmp = new Bitmap(16, 16);
        bars.SetMenuItem("Format\tCtrl+Shift+F", 0, 0, 60915, 0, 0, IntPtr.Zero);
        bars.SetMenuItem("", 0, 1, 0, 0, 0, IntPtr.Zero);
        bars.SetMenuItem("Code", 0, 2, 60950, 0, 7001, IntPtr.Zero);
        bars.SetMenuItem("Comment", 7001, 0, 60925, 8, 0, bmp.GetHbitmap());
        bars.SetMenuItem("Uncomment", 7001, 1, 60926, 1, 0, IntPtr.Zero);
        bars.UpdateMenus(sci.Handle, true, true, false);
        string conn;
        ((IConnectionInfo)addin).GetConnInfo(sci.Handle, out conn);
        Console.WriteLine("connection: " + conn);

        form.FormClosed += (s, e) => bars.Clear();
        Application.Run(form);
    }
}
