/*
 * Presents a COM-visible add-in, made of two dual interfaces and a class with a fixed Guid, that
 * copies a menu pushed to it item by item into two WinForms menu items. One item sits in the main
 * MenuStrip of an editor form and the other in editor context menus. SetMenuWnd has to run before
 * menus fill: it records the window that receives clicks, creates both root items, hooks context
 * menus and finds the main menu. SetMenuItem then adds or refreshes entries, each click posts its
 * id back to that window, and Clear removes everything again. saMenuCtx, showTop and showCtx are
 * static so that saMenuManager can prepend the context item to menus it builds.
 */
using SytaFen.Utils;
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using System.Reflection;
using SAVersionInfo;

namespace SytaFen {
    /// <summary>
    /// Dual interface through which the native side pushes menu entries and tells the add-in which
    /// window they belong to.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("9A73326A-05BB-4803-B5D9-D05CB5170D75")]
    public interface IBars {
        void SetMenuItem(String itemName, int menuId, int itemPos, int itemId, int itemState, int addSubMenuId, IntPtr hBmp);
        void SetMenuWnd(IntPtr wnd);
        void Clear();
        void UpdateMenus(IntPtr wnd, bool isTop, bool isCtx, bool isToolbar);
        void SetToolbarItem(String itemName, int itemId, int itemState, IntPtr hBmp);
    }

    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("895D7E15-9CC5-4EBE-B5C7-E25D3B6A1947")]
    public interface IConnectionInfo {
        void GetConnInfo(IntPtr wnd, out String s);
    }

    [Guid("627433D5-D5AD-47D1-A474-D4B2F03BBA2A")]
    public class MySQLWBAddin64 : IBars, IConnectionInfo {
        MenuStrip mainMenu;
        /// <summary>
        /// Static so saMenuManager can read them without a reference to the add-in; UpdateMenus
        /// writes both.
        /// </summary>
        public static bool showCtx = true;
        public static bool showTop = true;
        ToolStripMenuItem saMenu = null;
        /// <summary>
        /// Shared by all instances; saMenuManager puts it at the top of every context menu it
        /// builds while it is non-null, and Clear sets it back to null.
        /// </summary>
        public static ToolStripMenuItem saMenuCtx;
        /// <summary>
        /// Window last passed to SetMenuWnd; MenuClick posts each command to it.
        /// </summary>
        IntPtr menuWnd = IntPtr.Zero;
        /// <summary>
        /// saMenuManager wrappers installed so far, at most one per host control, closed by Clear
        /// to put the original managers back.
        /// </summary>
        ArrayList menus;
        /// <summary>
        /// Set when the last non-separator entry already existed, so that the separator following a
        /// refreshed entry is not added a second time.
        /// </summary>
        bool ignoreSep = false;
        /// <summary>
        /// Cached lookup of the backend's parameterless active_schema method, filled on first use
        /// by GetConnInfo.
        /// </summary>
        MethodInfo _active_schema = null;
        /// <summary>
        /// Captured on the constructing thread, and null if that thread has no synchronization
        /// context, so the finalizer can post Clear back there.
        /// </summary>
        System.Threading.SynchronizationContext ui = System.Threading.SynchronizationContext.Current;

        public MySQLWBAddin64() {
            menus = new ArrayList();
            // The native hook is optional: if SytaFen.dll or its export is missing, the call
            // throws, the exception is dropped and menus still work.
            try { SA_DLL.CbtHookInit(); } catch { }
        }

        /// <summary>
        /// The finalizer runs on the GC thread, so Clear is posted to the thread that created the
        /// add-in, the host's UI thread that owns the menus; a failed post is swallowed.
        /// </summary>
        ~MySQLWBAddin64() {
            try { if (ui != null) ui.Post(delegate { Clear(); }, null); } catch { }
        }

        // Error reporting support
        void LogError(Exception e, String ctx, String msg) {
            SA_DLL.LogError(e, ctx, msg);
        }

        //-------------------------------------------------------------------------
        public void MenuClick(Object sender, EventArgs e) {
            try {
                ToolStripMenuItem menu = (ToolStripMenuItem)sender;
                int id = (int)menu.Tag;
                // Posts message 0x111 with the item's id as wParam to menuWnd, handing the click
                // back to the window that defined the entry.
                WIN.PostMessage(menuWnd, 0x111, (UIntPtr)id, IntPtr.Zero);
            } catch { }
        }

        /// <summary>
        /// Depth-first search by Tag id through nested menu items; id 0 means the root itself, and
        /// null comes back when no descendant matches.
        /// </summary>
        ToolStripMenuItem FindMenuItem(ToolStripMenuItem menu, int itemId) {
            ToolStripMenuItem foundMenu;
            if (itemId == 0) return menu;
            for (int i = 0; i < menu.DropDownItems.Count; i++) {
                Object o = menu.DropDownItems[i];
                if (o is ToolStripMenuItem) {
                    ToolStripMenuItem m = (ToolStripMenuItem)o;
                    // Each item created by CreateItem gets an int Tag, so the cast holds;
                    // separators fail the type test and are skipped.
                    if ((int)m.Tag == itemId) {
                        return m;
                    } else {
                        foundMenu = FindMenuItem(m, itemId);
                        if (foundMenu != null) return foundMenu;
                    }
                }
            }
            return null;
        }

        void CreateItem(ToolStripMenuItem root, String itemName, int menuId, int itemId, int itemState, bool isSub, Image img) {
            ToolStripMenuItem menu;
            menu = FindMenuItem(root, menuId);
            if (menu == null) return;

            // An itemId of 0 stands for a separator, added unless the previous entry was an
            // existing one being refreshed.
            if (itemId == 0) {
                if (!ignoreSep)
                    menu.DropDownItems.Add(new ToolStripSeparator());
            } else {
                ToolStripMenuItem subMenu = FindMenuItem(menu, itemId);
                // A found item is updated in place rather than duplicated, which lets the native
                // side resend the whole menu.
                this.ignoreSep = (subMenu != null);
                if (!this.ignoreSep) {
                    subMenu = new ToolStripMenuItem();
                    subMenu.Tag = itemId;
                    subMenu.ImageTransparentColor = Color.White;
                    // This id is placed ahead of the last two entries: with 5 entries it goes in
                    // at index 3; with one or none it is simply appended.
                    if ((ushort)itemId == 60931 && menu.DropDownItems.Count > 1)
                        menu.DropDownItems.Insert(menu.DropDownItems.Count - 2, subMenu);
                    else
                        menu.DropDownItems.Add(subMenu);

                    // Submenu headers only open their drop-down, so only leaf entries get the
                    // click handler.
                    if (!isSub)
                        subMenu.Click += new EventHandler(MenuClick);
                }

                // A tab splits the caption from its shortcut text: "Format\tCtrl+F" shows "Format"
                // with "Ctrl+F" at the right. Submenu names are used whole.
                int idx = isSub ? -1 : itemName.IndexOf('\t');
                if (idx < 0) {
                    subMenu.Text = itemName;
                } else {
                    subMenu.Text = itemName.Substring(0, idx);
                    subMenu.ShortcutKeyDisplayString = itemName.Substring(idx + 1);
                }
                // The image made for the previous call is let go, so refreshes don't pile up bitmaps.
                if (subMenu.Image != null && subMenu.Image != img) subMenu.Image.Dispose();
                subMenu.Image = img;
                // Either of the two low bits disables the entry and bit value 8 checks it: a state
                // of 1 gives a disabled item, 8 an enabled checked one.
                subMenu.Enabled = (itemState & 3) == 0;
                subMenu.Checked = (itemState & 8) != 0;
            }
        }

        public void SetMenuItem(String itemName, int menuId, int itemPos, int itemId, int itemState, int addSubMenuId, IntPtr hBmp) {
            try {
                System.Drawing.Image img = null;
                bool isSub = addSubMenuId != 0;
                if (hBmp != IntPtr.Zero) {
                    img = System.Drawing.Image.FromHbitmap(hBmp);
                }
                // A submenu entry is keyed by addSubMenuId instead of itemId, so later entries can
                // name it as their menuId.
                if (isSub) itemId = addSubMenuId;
                if (saMenu != null) {
                    // Both menus receive identical entries; restoring the flag lets the
                    // context-menu pass start from the same value and leaves its result for the
                    // next call.
                    bool save = ignoreSep;
                    CreateItem(saMenu, itemName, menuId, itemId, itemState, isSub, img);
                    ignoreSep = save;
                }
                if (saMenuCtx != null) {
                    CreateItem(saMenuCtx, itemName, menuId, itemId, itemState, isSub, img);
                }
            } catch {
            }
        }

        bool IsHookedMng(Control c) {
            for (int i = 0; i < menus.Count; i++) {
                // Wrappers are matched by the control they replaced the manager on.
                if (((saMenuManager)menus[i]).host == c) return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first MenuStrip found depth-first among the descendants of c, or null if
        /// there is none.
        /// </summary>
        MenuStrip FindMainMenu(Control c) {
            MenuStrip ms;
            foreach (Control ctrl in c.Controls) {
                if (ctrl is MenuStrip) return (MenuStrip)ctrl;
                ms = FindMainMenu(ctrl);
                if (ms != null) return ms;
            }
            return null;
        }

        void SetMenuMng(Control c) {
            if (!IsHookedMng(c)) menus.Add(new saMenuManager(c));
        }

        public void SetMenuWnd(IntPtr wnd) {
            try {
                this.menuWnd = wnd;
                // Returns null for a window that is not a WinForms control in this process, and
                // then nothing more is done.
                Control e = Control.FromHandle(menuWnd);
                if (e == null) return;
                // Both root items are created together and cleared together, so checking one
                // covers both.
                if (saMenuCtx == null) {
                    saMenuCtx = new ToolStripMenuItem("SQL Assistant");
                    saMenu = new ToolStripMenuItem("SQL Assistant");
                }
                if (e.GetType().ToString() == "MySQL.Forms.ScintillaControl") {
                    ContextMenuStrip cms = (ContextMenuStrip)REF.GetProp(e, "ContextMenuStrip");
                    // Skipped when the context menu already holds the item or starts with an item
                    // of the same caption, so repeated calls don't stack copies.
                    if (cms != null && !cms.Items.Contains(saMenuCtx) && (cms.Items.Count == 0 || cms.Items[0].Text != "SQL Assistant")) {
                        cms.Items.Insert(0, new ToolStripSeparator());
                        // Two inserts at index 0 leave the add-in item first and the separator
                        // second.
                        cms.Items.Insert(0, saMenuCtx);
                    }
                } else {
                    try {
                        // Other controls get their menu manager wrapped so context menus built
                        // later carry the add-in item.
                        SetMenuMng(e);
                    } catch { }
                }
                // Climbs to the enclosing editor form to find the main menu; the top menu is
                // re-placed only when that menu changes.
                while (e != null) {
                    if (e.GetType().Name.EndsWith("DbSqlEditor") || e.GetType().Name.EndsWith("SqlIdeForm")) {
                        MenuStrip ms = FindMainMenu(e);
                        if (ms != mainMenu) {
                            mainMenu = ms;
                            UpdateTopMenu();
                        }
                        break;
                    }
                    e = e.Parent;
                }
            } catch { }
        }

        void ClearMenusMng() {
            for (int i = 0; i < menus.Count; i++) {
                ((saMenuManager)menus[i]).Close();
            }
            menus.Clear();
        }

        public void Clear() {
            try {
                if (saMenu != null) {
                    // Removing the top item before dropping references leaves the main menu as it
                    // was before the add-in.
                    if (mainMenu != null) mainMenu.Items.Remove(saMenu);
                    saMenu = null;
                    saMenuCtx = null;
                    mainMenu = null;
                    ClearMenusMng();
                }
            } catch { }
        }

        public void UpdateTopMenu() {
            if (saMenu != null) {
                if (showTop) {
                    // The add-in menu goes in at index 4, so the main menu needs at least four
                    // items for this insert to work.
                    if (!mainMenu.Items.Contains(saMenu)) mainMenu.Items.Insert(4, saMenu);
                } else {
                    mainMenu.Items.Remove(saMenu);
                }
            }
        }

        /// <summary>
        /// Records both flags for later menus; only the top menu is updated at once, while context
        /// menus see showCtx the next time they are built.
        /// </summary>
        public void UpdateMenus(IntPtr wnd, bool isTop, bool isCtx, bool isToolbar) {
            try {
                showTop = isTop;
                showCtx = isCtx;
                UpdateTopMenu();
            } catch { }
        }

        public void GetConnInfo(IntPtr wnd, out String s) {
            // s stays empty unless an editor ancestor with a backend is found.
            s = "";
            try {
                Control c = Control.FromHandle(wnd);
                if (c == null) return;
                // The walk starts at the parent, so the control for wnd itself is never tested.
                while (c.Parent != null) {
                    c = c.Parent;
                    if (c.GetType().ToString().EndsWith("DbSqlEditor")) {
                        Object be = REF.GetProp(c, "Backend");
                        // An editor without a backend doesn't end the search; the climb goes on to
                        // higher ancestors.
                        if (be == null) continue;
                        if (_active_schema == null) _active_schema = be.GetType().GetMethod("active_schema", new Type[] { });
                        // If active_schema returns "shop", s becomes "Schema: shop".
                        if (_active_schema != null) s = "Schema: " + _active_schema.Invoke(be, null);
                        break;
                    }
                    // For this form type the loop stops once a backend is found, and s stays
                    // empty.
                    if (c.GetType().ToString().EndsWith("SqlIdeForm")) {
                        Object be = REF.GetProp(c, "Backend");
                        if (be != null) {
                            Object _ref = REF.GetField(be, "_ref");
                            break;
                        }
                    }
                }
            } catch { }
        }

        public void SetToolbarItem(String itemName, int itemId, int itemState, IntPtr hBmp) {
        }
    }
}
