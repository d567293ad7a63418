// Plays the Office application (an Access SQL view whose command bars, from the "office" stand-in,
// are drawn as WinForms menus a user can click) and the native core (the IBars calls it makes),
// to run the Office add-in (006). Clicks reach the native stand-ins, which record them.
using System;
using System.Drawing;
using System.Windows.Forms;
using Extensibility;
using SytaFen.Mso;
using Office = Microsoft.Office.Core;

static class Program
{
    static Office.Application app;
    static MenuStrip mainMenu = new MenuStrip();
    static ContextMenuStrip sqlMenu = new ContextMenuStrip();

    [STAThread]
    static void Main()
    {
        app = new Office.Application();
        Office.CommandBar top = app.CommandBars.Add("Menu Bar", Office.MsoBarType.msoBarTypeMenuBar);
        foreach (string s in new[] { "&File", "&Edit", "&View", "&Insert", "&Query", "&Tools", "&Window", "&Help" })
            top.Controls.Add(Office.MsoControlType.msoControlPopup, 1, "", null, false).Caption = s;
        Office.CommandBar ctx = app.CommandBars.Add("Query SQLText", Office.MsoBarType.msoBarTypePopup);
        foreach (string s in new[] { "Cu&t", "&Copy", "&Paste" })
            ctx.Controls.Add(Office.MsoControlType.msoControlButton, 1, "", null, false).Caption = s;

        var form = new Form { Text = "Query1 : Select Query (SQL view)", Size = new Size(640, 400) };
        var editor = new RichTextBox { Dock = DockStyle.Fill, Text = "SELECT * FROM Orders;", ContextMenuStrip = sqlMenu };
        form.Controls.Add(editor);
        form.Controls.Add(mainMenu);
        form.MainMenuStrip = mainMenu;

        // Office loads the add-in at startup.
        Array custom = null;
        new Addin().OnConnection(app, ext_ConnectMode.ext_cm_Startup, null, ref custom);

        // The native core creates its own instance and fills the menus for the SQL editor.
        IBars core = new Addin();
        core.SetMenuWnd(editor.Handle);
        core.SetMenuItem("Format", 0, 0, 60915, 0, 0, new Bitmap(16, 16).GetHbitmap());
        core.SetMenuItem("", 0, 1, 0, 0, 0, IntPtr.Zero);
        core.SetMenuItem("Code", 0, 2, 60950, 0, 7001, IntPtr.Zero);
        core.SetMenuItem("Comment", 7001, 0, 60925, 8, 0, IntPtr.Zero);
        core.SetMenuItem("Uncomment", 7001, 1, 60926, 1, 0, IntPtr.Zero);
        core.UpdateMenus(editor.Handle, true, true, false);
        Render();

        form.FormClosed += delegate { core.Clear(); };
        Application.Run(form);
    }

    static void Render()
    {
        Render(app.CommandBars["Menu Bar"], mainMenu.Items);
        Render(app.CommandBars["Query SQLText"], sqlMenu.Items);
    }

    static void Render(Office.CommandBar bar, ToolStripItemCollection items)
    {
        items.Clear();
        foreach (Office.CommandBarControl ctl in bar.Controls)
        {
            if (!ctl.Visible) continue;
            if (ctl.BeginGroup && items.Count > 0) items.Add(new ToolStripSeparator());
            var item = new ToolStripMenuItem(ctl.Caption) { Enabled = ctl.Enabled };
            var popup = ctl as Office.CommandBarPopup;
            if (popup != null)
                Render(popup.CommandBar, item.DropDownItems);
            else
            {
                item.Checked = ((Office.CommandBarButton)ctl).State == Office.MsoButtonState.msoButtonDown;
                item.Click += delegate { ctl.Execute(); mainMenu.BeginInvoke((Action)Render); };
            }
            items.Add(item);
        }
    }
}
