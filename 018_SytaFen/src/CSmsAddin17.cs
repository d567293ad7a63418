/*
 * Builds the SQL Assistant command-bar menus of the IDE and keeps them in step: a submenu in the
 * main menu bar and in several editor context menus, a toolbar, and a popup in the results-grid
 * context menu. Outside callers drive it through SetMenuItem, SetToolbarItem, UpdateMenus,
 * SetMenuWnd and Clear, and SetMenuItem and UpdateMenus first run AddMenus, which creates the bars
 * once and files every SQL Assistant popup except the grid one in the static menus list. Controls
 * are matched by the numeric ID kept in their Tag. The prevPos cursor and the isSepar flag carry
 * state from one call to the next, so items are expected in display order, with a zero ID standing
 * for a separator. A click posts the ID as WM_COMMAND to the window given by SetMenuWnd, while
 * grid-menu clicks run named grid commands or export the focused grid to a new Excel sheet.
 */
using Microsoft.VisualStudio.CommandBars;
using SytaFen.Utils;
using System;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;

namespace SytaFen
{
    /// <summary>
    /// Exposed to COM with a fixed GUID and no generated class interface, so COM callers reach it
    /// through IBars and IFileOperations.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("932D0A10-79AD-4BC4-8E91-47DD40B8B9DD")]
    public class CSmsAddin17 : IBars, IFileOperations
    {
        /// <summary>
        /// Every popup created by AddMenu, top-level ID-0 copies and submenus alike. It is static,
        /// so all instances share it, and AddMenus builds the bars only while it is null.
        /// </summary>
        private static ArrayList menus;

        /// <summary>
        /// Window that receives WM_COMMAND for clicked items; IntPtr.Zero means no target, and
        /// SetMenuWnd then disables all but Options and About.
        /// </summary>
        private IntPtr menuWnd;
        /// <summary>
        /// Number of trailing controls (Options and About) that new items in ID-0 popups are
        /// inserted before; it is 0 while AddMenus adds those two and 2 afterwards.
        /// </summary>
        private int menuOffs;
        /// <summary>
        /// Set by a zero-ID call to SetMenuItem or SetToolbarItem and used as BeginGroup by the
        /// next control created, which puts a separator above it.
        /// </summary>
        private bool isSepar;
        /// <summary>
        /// Check-mark picture converted once and reused for every item whose state has bit 8 set.
        /// </summary>
        private stdole.StdPicture checkImg;

        private Microsoft.VisualStudio.CommandBars.CommandBar toolbar;
        /// <summary>
        /// Kept apart from menus because its controls carry command names, not numeric IDs, in
        /// their Tag.
        /// </summary>
        private Microsoft.VisualStudio.CommandBars.CommandBarPopup gridMenu;
        /// <summary>
        /// 1-based index of the control last matched by a lookup, or 0 after a failed scan.
        /// AddMenu, AddMenuItem and AddButtonItem all share it, so items arriving in order are
        /// found at prevPos or prevPos + 1 without a full scan.
        /// </summary>
        private int prevPos;
        
        /// <summary>
        /// One handler delegate attached to every numeric-ID button.
        /// </summary>
        private _CommandBarButtonEvents_ClickEventHandler btnClick;
        /// <summary>
        /// Last isCtx passed to UpdateMenus; SetMenuWnd uses it to decide whether context-menu
        /// popups may be shown.
        /// </summary>
        private bool hasCtx;
        
        /// <summary>
        /// Converts the check picture and creates the shared click delegate before any menu is
        /// built.
        /// </summary>
        public CSmsAddin17()
        {
            SytaFenantPackage.FindDTEService(false);
            
            WIN.SADebugLog("CSmsAddin17()");
            checkImg = ImageConverter.ImageToIPicture(DocMng.Properties.Resources_DocMng.CheckImg);
            btnClick = MenuItemClick;
        }

        ~CSmsAddin17()
        {
            WIN.SADebugLog("~CSmsAddin17()");
        }

        private void LogError(Exception e, string ctx, string msg)
        {
            SA_DLL.LogError(e, ctx, msg);
        }

        /// <summary>
        /// An empty Tag gives 0, the ID of the top-level SQL Assistant popups. A non-numeric Tag
        /// makes Int32.Parse throw, and the caller's catch block then ends the current operation.
        /// </summary>
        private static int GetID(CommandBarControl ctl)
        {
            if (ctl.Tag == "") 
                return 0;
            return Int32.Parse(ctl.Tag);
        }

        private static void SetID(CommandBarControl ctl, int id)
        {
            ctl.Tag = id.ToString();
        }

        /// <summary>
        /// Finds the popup tagged menuId in menuTop, or inserts a new one at menuPos, then sets its
        /// caption and enabled state. Lookup is skipped for menuId 0, so every call with ID 0
        /// creates a new popup; AddMenus makes one such call per bar.
        /// </summary>
        private void AddMenu(CommandBar menuTop, string menuName, int menuId, int menuState, int menuPos, bool addSepar)
        {
            try
            {
                if (menuTop == null) return;
                var cnt = menuTop.Controls.Count;
                if (cnt == 0) return;
                CommandBarPopup popup = null;
                if (menuId != 0)
                {
                    // Fast path: check the control at prevPos, then the one after it, before a
                    // full scan. For example, after a match at index 3, the next ID in order is
                    // found at index 4 with one increment.
                    if (prevPos > 0 && prevPos <= cnt)
                    {
                        if (CSmsAddin17.GetID(menuTop.Controls[prevPos]) == menuId)
                            popup = (CommandBarPopup)menuTop.Controls[prevPos];
                        else if (prevPos < cnt)
                        {
                            prevPos++;
                            if (CSmsAddin17.GetID(menuTop.Controls[prevPos]) == menuId)
                                popup = (CommandBarPopup)menuTop.Controls[prevPos];
                        }
                    }
                    if (popup == null)
                    {
                        // Full scan; prevPos ends at the match's index, or 0 if nothing matches,
                        // which turns off the fast path for the next lookup.
                        prevPos = 0;
                        foreach (CommandBarControl itm in menuTop.Controls)
                        {
                            if (CSmsAddin17.GetID(itm) == menuId)
                            {
                                popup = (CommandBarPopup)itm;
                                prevPos = itm.Index;
                                break;
                            }
                        }
                    }
                }

                if (popup == null)
                {
                    // Added as temporary, so the control is not kept when the IDE restarts.
                    popup = (CommandBarPopup)menuTop.Controls.Add(MsoControlType.msoControlPopup, 1, "", menuPos, true);
                    SetID(popup, menuId);
                    popup.BeginGroup = isSepar;
                    // After the insert, the control that stood at menuPos is at menuPos + 1.
                    // Marking it BeginGroup separates the new popup from the bar's own items.
                    if (addSepar)
                        menuTop.Controls[menuPos + 1].BeginGroup = true;
                    // Submenus go into the shared list too, so SetMenuItem can later find every
                    // copy with a given ID.
                    if (CSmsAddin17.menus == null)
                        CSmsAddin17.menus = new ArrayList();
                    CSmsAddin17.menus.Add(popup);
                }

                popup.Caption = menuName;
                // Bits 0 and 1 of the state mean disabled: states 0 and 4 enable, while 1, 2 and 3
                // disable.
                popup.Enabled = (menuState & 3) == 0;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Finds or appends the button tagged itemId in a popup, then refreshes its caption,
        /// shortcut text, enabled state and picture, so repeated calls update existing items in
        /// place.
        /// </summary>
        private void AddMenuItem(CommandBarPopup menu, string itemName, int itemId, int itemState, IntPtr hBmp)
        {
            try
            {
                if (menu == null) return;
                CommandBarControls menuItems = menu.Controls;
                var cnt = menuItems.Count;

                CommandBarButton btn = null;
                // Same in-order lookup as AddMenu, sharing its prevPos cursor.
                if (prevPos > 0 && prevPos <= cnt)
                {
                    if (GetID(menuItems[prevPos]) == itemId)
                        btn = (CommandBarButton)menuItems[prevPos];
                    else if (prevPos < cnt)
                    {
                        prevPos++;
                        if (GetID(menuItems[prevPos]) == itemId)
                            btn = (CommandBarButton)menuItems[prevPos];
                    }
                }
                if (btn == null)
                {
                    prevPos = 0;
                    foreach (CommandBarControl itm in menu.Controls)
                    {
                        if (GetID(itm) == itemId)
                        {
                            btn = (CommandBarButton)itm;
                            prevPos = itm.Index;
                            break;
                        }
                    }
                }

                if (btn == null)
                {
                    // The new item normally goes after the last control, and in ID-0 popups it
                    // moves back by menuOffs. Example: 5 controls ending in Options and About give
                    // 5 + 1 - 2 = 4, so the item lands just before Options.
                    cnt++;
                    if (GetID(menu) == 0)
                        cnt -= menuOffs;
                    // In the popup tagged 8, a new item goes before the last control once the
                    // popup holds at least one control.
                    if (GetID(menu) == 8 && cnt > 1)
                        cnt--;
                    btn = (CommandBarButton)menuItems.Add(MsoControlType.msoControlButton, 1, "", cnt, true);
                    btn.Style = MsoButtonStyle.msoButtonIconAndCaption;
                    if (hBmp != IntPtr.Zero)
                        SetMenuIcon(btn, Image.FromHbitmap(hBmp));
                    SetID(btn, itemId);
                    btn.BeginGroup = isSepar;
                    if (btnClick == null)
                        btnClick = new _CommandBarButtonEvents_ClickEventHandler(MenuItemClick);
                    btn.Click += btnClick;

                    // For item 60901 in a top-level popup, the popup's second-to-last control gets
                    // a separator.
                    if (itemId == 60901 && GetID(menu) == 0)
                        ((CommandBarButton)menu.Controls[menu.Controls.Count - 1]).BeginGroup = true;
                }
                else if (hBmp != IntPtr.Zero)
                {
                    // Existing buttons keep their icon; only items 60899 and 60900 have it
                    // replaced on each call.
                    if (itemId == 60899 || itemId == 60900)
                        SetMenuIcon(btn, Image.FromHbitmap(hBmp));
                }

                // Text after a tab becomes the shortcut label: Find, a tab, then Ctrl+F gives
                // caption Find and shortcut text Ctrl+F.
                var colpos = itemName.IndexOf('\t');
                if (colpos < 0)
                {
                    btn.Caption = itemName;
                }
                else
                {
                    btn.Caption = itemName.Substring(0, colpos);
                    btn.ShortcutText = itemName.Substring(colpos + 1);
                }
                btn.Enabled = (itemState & 3) == 0;
                // Bit 8 shows the check picture. Without it and without a bitmap, the picture is
                // cleared, so an unchecked item loses the mark, while an item given a bitmap keeps
                // its current picture.
                if ((itemState & 8) != 0)
                    btn.Picture = checkImg;
                else if (hBmp == IntPtr.Zero)
                    btn.Picture = null;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Toolbar counterpart of AddMenuItem. Buttons are icon-only and always appended at the
        /// end, and caption and separator are set only when a button is created. An existing button
        /// only has its icon refreshed, for IDs 60899 and 60900.
        /// </summary>
        private void AddButtonItem(CommandBar menu, string itemName, int itemId, int itemState, IntPtr hBmp)
        {
            try
            {
                if (menu == null) return;
                CommandBarControls menuItems = menu.Controls;
                var cnt = menuItems.Count;

                CommandBarButton btn = null;
                if (prevPos > 0 && prevPos <= cnt)
                {
                    if (GetID(menuItems[prevPos]) == itemId)
                        btn = (CommandBarButton)menuItems[prevPos];
                    else if (prevPos < cnt)
                    {
                        prevPos++;
                        if (GetID(menuItems[prevPos]) == itemId)
                            btn = (CommandBarButton)menuItems[prevPos];
                    }
                }
                if (btn == null)
                {
                    prevPos = 0;
                    foreach (CommandBarControl itm in menu.Controls)
                    {
                        if (CSmsAddin17.GetID(itm) == itemId)
                        {
                            btn = (CommandBarButton)itm;
                            prevPos = itm.Index;
                            break;
                        }
                    }
                }

                if (btn == null)
                {
                    cnt++;
                    btn = (CommandBarButton)menuItems.Add(MsoControlType.msoControlButton, 1, "", cnt, true);
                    btn.Caption = itemName;
                    btn.Style = MsoButtonStyle.msoButtonIcon;
                    if (hBmp != IntPtr.Zero)
                        SetMenuIcon(btn, Image.FromHbitmap(hBmp));
                    SetID(btn, itemId);
                    btn.BeginGroup = isSepar;
                    btn.Click += btnClick;
                }
                else if (hBmp != IntPtr.Zero)
                {
                    if (itemId == 60899 || itemId == 60900)
                        SetMenuIcon(btn, Image.FromHbitmap(hBmp));
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Every pixel matching the top-right corner colour is replaced by one fixed colour, and
        /// the copy is then converted to the button's picture; exceptions are swallowed.
        /// </summary>
        private static void SetMenuIcon(CommandBarButton btn, Bitmap bmp)
        {
            try
            {
                // Cloning to 24-bit RGB gives every pixel the same full alpha, so the colour
                // comparison depends on RGB alone.
                Bitmap nbmp = bmp.Clone(new Rectangle(0, 0, bmp.Width, bmp.Height), System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                Color nclr = nbmp.GetPixel(nbmp.Width - 1, 0);
                for (var x = 0; x < nbmp.Width; x++)
                {
                    for (var y = 0; y < nbmp.Height; y++)
                    {
                        if (nbmp.GetPixel(x, y) == nclr)
                            nbmp.SetPixel(x, y, Color.FromArgb(0, 254, 0));
                    }
                }
                btn.Picture = ImageConverter.ImageToIPicture(nbmp);
                // The picture holds its own copy of the bitmap.
                nbmp.Dispose();
                // Disposing bmp frees only the managed copy made by Image.FromHbitmap; the
                // caller's HBITMAP is not touched.
                bmp.Dispose();
            }
            catch
            {
            }
        }

        /// <summary>
        /// IDs 101 and 102 open preferences page 0 or 1 directly. Any other ID is posted to menuWnd
        /// as WM_COMMAND and handled asynchronously.
        /// </summary>
        void MenuItemClick(CommandBarButton item, ref bool cancelDefault)
        {
            try
            {
                int cmd = GetID(item);
                if (cmd == 101 || cmd == 102)
                {
                    SA_DLL.PrefsShow((byte)(cmd - 101));
                }
                else
                {
                    WIN.PostMessage(menuWnd, WIN.WM_COMMAND, (UIntPtr)cmd, IntPtr.Zero);

                    int id;
                    // Offsets 38, 67 and 68 are IDs 60932, 60961 and 60962. After such a click,
                    // controls with IDs above 65535 are removed from every copy of the submenu
                    // that holds the clicked item.
                    int cmdOffs = cmd - 60894;
                    if (cmdOffs == 38 || cmdOffs == 67 || cmdOffs == 68)
                    {
                        // item.Parent is the submenu's CommandBar, and its Parent is the popup
                        // control whose ID names the submenu.
                        id = GetID((CommandBarControl)item.Parent.Parent);
                        foreach (CommandBarPopup popup in menus)
                        {
                            if (GetID(popup) == id)
                            {
                                // Walked from the end, so a deletion shifts no control still to be read.
                                for (var n = popup.Controls.Count; n >= 1; n--)
                                {
                                    if (GetID(popup.Controls[n]) > 65535)
                                        popup.Controls[n].Delete(false);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns null when no bar has the name, because the indexer's exception is swallowed.
        /// With fromBack, bars are scanned from the highest index down, so the last bar with that
        /// name wins when several share it.
        /// </summary>
        private CommandBar GetBar(string menuName, bool fromBack = false)
        {
            try
            {
                CommandBars bars = (CommandBars)SSMS_IDE.dte.CommandBars;
                if (!fromBack)
                {
                    return bars[menuName];
                }
                for(var n = bars.Count; n >= 1; n--)
                {
                    if (bars[n].Name == menuName)
                        return bars[n];
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// The Tag holds a command name, not a numeric ID; GridMenuClick dispatches on that name.
        /// </summary>
        private CommandBarButton AddGridMenu(CommandBarPopup prn, string caption, string cmdName, int pos)
        {
            CommandBarButton ctrl = (CommandBarButton)prn.Controls.Add(MsoControlType.msoControlButton, 1, "", pos, true);
            ctrl.Caption = caption;
            ctrl.Tag = cmdName;
            ctrl.Click += GridMenuClick;
            return ctrl;
        }

        /// <summary>
        /// While menus is null, this finds or creates the toolbar, the grid popup and one ID-0
        /// popup per target bar, then gives each popup Options and About. It returns true at once
        /// when menus is set or no DTE exists. Otherwise it returns false until at least one popup
        /// exists, so later calls retry.
        /// </summary>
        private bool AddMenus()
        {
            try
            {
                if (menus != null || SSMS_IDE.dte == null)
                    return true;
                // Reuses an existing SQL Assistant toolbar, so a second one is not added.
                toolbar = GetBar("SQL Assistant");
                if (toolbar == null)
                {
                    toolbar = ((CommandBars)SSMS_IDE.dte.CommandBars).Add("SQL Assistant", MsoBarPosition.msoBarTop);
                    toolbar.Visible = true;
                }

                if (gridMenu == null)
                {
                    CommandBar gridCmdBar = GetBar("SQL Results Grid Tab Context");
                    if (gridCmdBar != null)
                    {
                        // Inserted first in the grid context menu; the control now at index 2, the
                        // menu's former first item, gets a separator.
                        gridMenu = (CommandBarPopup)(gridCmdBar.Controls.Add(MsoControlType.msoControlPopup, 1, "", 1, true));
                        gridMenu.Caption = "SQL Assistant";
                        gridCmdBar.Controls[2].BeginGroup = true;
                        AddGridMenu(gridMenu, "Find Value...", "GridFind", 1);
                        AddGridMenu(gridMenu, "Find Column...", "GridColumns", 2);
                        AddGridMenu(gridMenu, "Open in Excel", "GridOpenExcel", 3).BeginGroup = true;
                        AddGridMenu(gridMenu, "Pivot/Analyze Data...", "GridDataPivot", 4);
                        AddGridMenu(gridMenu, "Copy as SQL INSERT Commands...", "GridScriptData", 5);
                        AddGridMenu(gridMenu, "Copy Contents to New Grid", "GridCopyAll", 6).BeginGroup = true;
                        AddGridMenu(gridMenu, "Copy Selection to New Grid", "GridCopyRows", 7);
                    }
                }

                // The popup goes at position 5 of the main menu bar, and at position 1 with a
                // separator after it in each editor context menu. Bars that are not found are
                // skipped inside AddMenu.
                AddMenu(GetBar("MenuBar"), "SQL Assistant", 0, 0, 5, false);
                AddMenu(GetBar("SQL Files Editor Context"), "SQL Assistant", 0, 0, 1, true);
                AddMenu(GetBar("Code Window"), "SQL Assistant", 0, 0, 1, true);
                AddMenu(GetBar("Query SQL Pane"), "SQL Assistant", 0, 0, 1, true);
                AddMenu(GetBar("Sql Editor Context Menu", true), "SQL Assistant", 0, 0, 1, true);

                // Options is added with isSepar set, so it starts a group. menuOffs is still 0
                // here, so both items land at the end of each new popup, and setting it to 2
                // afterwards keeps later items above them.
                foreach (CommandBarPopup popup in menus)
                {
                    isSepar = true;
                    AddMenuItem(popup, "Options...", 101, 0, IntPtr.Zero);
                    isSepar = false;
                    AddMenuItem(popup, "About...", 102, 0, IntPtr.Zero);
                }
                menuOffs = 2;
                return menus != null;
            }
            catch (Exception e)
            {
                this.LogError(e, "AddMenus", "");
                return false;
            }
        }

        /// <summary>
        /// Two names run local code, and every other name goes to the IDE's grid command handler;
        /// GridColumns also goes there when no package instance exists.
        /// </summary>
        private void GridMenuClick(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            if (Ctrl.Tag == "GridOpenExcel")
            {
                OpenCurrentGridInExcel();
            }
            else if (Ctrl.Tag == "GridColumns" && SytaFenantPackage.Instance != null)
            {
                SytaFenantPackage.Instance.ShowGridColumnsPane();
            }
            else
                SSMS_IDE.ExecuteGridCommand(Ctrl.Tag);
        }

        /// <summary>
        /// Adds or updates one item in every popup whose ID equals menuId, or, with addSubMenuId
        /// set, a submenu with that ID. A zero itemId adds nothing and only sets isSepar for the
        /// next item, and any other itemId clears it again afterwards.
        /// </summary>
        public void SetMenuItem(string itemName, int menuId, int itemPos, int itemId, int itemState, int addSubMenuId,  IntPtr hBmp)
        {
            try
            {
                if(!AddMenus())
                    return;

                if (itemId != 0)
                {
                    // cnt is read once, so submenus appended to menus during this loop are not
                    // visited in the same call.
                    int n, cnt = menus.Count;
                    for (n = 0; n < cnt; n++)
                    {
                        CommandBarPopup popup = (CommandBarPopup)menus[n];
                        if (GetID(popup) == menuId)
                        {
                            if (addSubMenuId == 0)
                            {
                                AddMenuItem(popup, itemName, itemId, itemState, hBmp);
                            }
                            else
                            {
                                // Submenus go at the end of the popup's bar, before Options and
                                // About in ID-0 popups, and take itemState as their enabled state.
                                AddMenu(popup.CommandBar, itemName, addSubMenuId, itemState, popup.Controls.Count + 1 - (menuId == 0 ? menuOffs : 0), false);
                            }
                        }
                    }
                }
                isSepar = (itemId == 0);
            }
            catch
            {
            }
        }

        /// <summary>
        /// With no window, every item except Options and About is disabled, and a later non-zero
        /// window does not re-enable them here. Context-menu copies of the top popup are shown only
        /// when a window exists and the last UpdateMenus allowed context menus.
        /// </summary>
        public void SetMenuWnd(IntPtr wnd)
        {
            try
            {
                menuWnd = wnd;
                if (menus == null)
                    return;
                if (wnd == IntPtr.Zero)
                {
                    foreach (CommandBarPopup m in menus)
                    {
                        foreach (CommandBarControl i in m.Controls)
                        {
                            int id = GetID(i);
                            i.Enabled = id == 101 || id == 102;
                        }
                    }
                }
                foreach (CommandBarPopup itm in menus)
                {
                    if (GetID(itm) == 0 && itm.Parent.Type == MsoBarType.msoBarTypePopup)
                        itm.Visible = (hasCtx && wnd != IntPtr.Zero);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Deletes the toolbar and hides the top-level popups but leaves them in menus, so AddMenus
        /// does not rebuild them. The log line is written even when an error was swallowed.
        /// </summary>
        public void Clear()
        {
            try
            {
                if (toolbar != null)
                    toolbar.Delete();
                foreach (CommandBarPopup itm in menus)
                {
                    if (GetID(itm) == 0)
                        itm.Visible = false;
                }
            }
            catch
            {
            }
            WIN.SADebugLog("After clear menu");
        }

        /// <summary>
        /// Main-menu copies of the top popup are shown when isTop is set, and context-menu copies
        /// when isCtx is set. It also stores isCtx for SetMenuWnd and shows or hides the toolbar.
        /// </summary>
        public void UpdateMenus(IntPtr wnd, bool isTop, bool isCtx, bool isToolbar)
        {
            try
            {
                if (!AddMenus())
                    return;
                hasCtx = isCtx;
                foreach (CommandBarPopup itm in menus)
                {
                    if (GetID(itm) == 0)
                        itm.Visible = (isTop && itm.Parent.Type == MsoBarType.msoBarTypeMenuBar) || 
                            (isCtx && itm.Parent.Type == MsoBarType.msoBarTypePopup);
                }
                toolbar.Visible = isToolbar;
            }
            catch
            {
            }
        }

        public void OpenFile(string filename)
        {
            SSMS_IDE.dte.ItemOperations.OpenFile(filename);
        }

        /// <summary>
        /// A zero ID marks a separator before the next toolbar button. Without a toolbar or a
        /// bitmap, nothing is added and isSepar stays as it was.
        /// </summary>
        public void SetToolbarItem(string itemName, int itemId, int itemState, IntPtr hBmp)
        {
            if (itemId == 0)
            {
                isSepar = true;
                return;
            }
            if (toolbar != null && hBmp != IntPtr.Zero)
            {
                AddButtonItem(toolbar, itemName, itemId, itemState, hBmp);
                isSepar = false;
            }
        }

        /// <summary>
        /// Underscores become spaces, and a space goes before each uppercase letter that follows a
        /// lowercase one. Walking from the end keeps unvisited indices stable after an insert.
        /// Example: order_TotalID gives order Total ID.
        /// </summary>
        private string NameToTitle(string s)
        {
            string r = s.Replace('_', ' ');
            for (var n = r.Length - 1; n >= 0; n--)
            {
                if (r.Substring(n, 1) != r.Substring(n, 1).ToLower() && n > 0 && r.Substring(n - 1, 1) != r.Substring(n - 1, 1).ToUpper())
                    r = r.Insert(n, " ");
            }
            return r;
        }

        /// <summary>
        /// Exports the focused results grid to a new Excel sheet through late-bound COM, with a
        /// header of titled column names, text-formatted date columns, frozen header, filter and
        /// banded rows. Errors inside the try are logged, not thrown.
        /// </summary>
        public void OpenCurrentGridInExcel()
        {
            GridAccessor ga = new GridAccessor(SSMS_IDE.FocusedGrid);
            // GetTypeFromProgID returns null when Excel is not registered, and CreateInstance then
            // throws into the catch below.
            Type xla = Type.GetTypeFromProgID("Excel.Application");
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                dynamic excel = Activator.CreateInstance(xla);
                dynamic workbook = excel.WorkBooks.Add(-4167);
                dynamic ws = workbook.Sheets.Add();
                try {
                    // cols is the schema table's row count, one schema row per result column.
                    int n, cols = ga.SchemaTable.Rows.Count;
                    long rows = ga.RowCount;
                    // Row 0 holds the header and rows 1..rows hold the data, so the sheet spans rows + 1
                    // rows and cols columns. All values are written in one Range assignment.
                    object[,] values = new object[rows + 1, cols];

                    // Date columns are set to the text format before values arrive, so Excel keeps
                    // the grid's strings rather than converting them.
                    for (int j = 0; j < ga.SchemaTable.Rows.Count; j++)
                    {
                        if (ga.ColumnType(j).Contains("date"))
                            ws.Range[ws.cells[2, j + 1], ws.cells[rows + 1, j + 1]].Numberformat = "@";
                    }

                    for (n = 0; n < cols; n++)
                    {
                        values[0, n] = NameToTitle(ga.ColumnName(n));
                    }
                    for (long m = 0; m < rows; m++)
                    {
                        for (n = 0; n < cols; n++)
                        {
                            // Cells are read with a column index one higher than the schema index
                            // used for the names.
                            values[m + 1, n] = ga.GetCellDataAsString(m, n + 1);
                        }
                    }

                    ws.Range[ws.Cells[1, 1], ws.Cells[rows + 1, cols]].Value = values;

                    // Header row: bold and shaded, then AutoFormat over the whole table.
                    dynamic ri = ws.Range[ws.cells[1, 1], ws.cells[1, cols]];
                    ri.Font.Bold = true;
                    ri.Interior.ColorIndex = 37;
                    ri.Interior.Pattern = 1;
                    ws.Range[ws.cells[1, 1], ws.cells[rows + 1, cols]].AutoFormat();
                    if (rows > 0)
                    {
                        ri = ws.Range[ws.cells[1, 1], ws.cells[rows + 1, cols]];
                        // Border indices 7 to 12 cover the four outer edges and the inside
                        // vertical and horizontal lines of the table range.
                        for (var z = 7; z <= 12; z++)
                        {
                            var borders = ri.Borders[z];
                            borders.LineStyle = 1;
                            borders.Weight = 2;
                            borders.ColorIndex = 15;
                        }
                        // Selecting row 2 before setting FreezePanes fixes the header row in
                        // place.
                        ri = ws.Range[ws.rows[2], ws.rows[2]];
                        ri.Select();
                        ws.Application.ActiveWindow.FreezePanes = true;
                        ri = ws.Range[ws.cells[2, 1], ws.cells[2, 1]];
                        ri.AutoFilter();
                        // The banding formula is written to a scratch cell below the table and
                        // read back through FormulaLocal, which gives it in the user's locale
                        // syntax. The cell is then cleared, and that text becomes the condition.
                        ri = ws.Range[ws.cells[rows + 2, 1], ws.cells[rows + 2, 1]];
                        ri.Formula = "=MOD(ROW(),2)=0";
                        var formula = ri.FormulaLocal();
                        ri.ClearContents();
                        ri = ws.Range[ws.cells[2, 1], ws.cells[rows + 1, cols]];
                        ri.Select();
                        // Expression-based conditional format on the data rows: rows where ROW()
                        // is even are shaded.
                        var interior = ws.Application.Selection.FormatConditions.Add(2, null, formula, null).Interior;
                        interior.ColorIndex = 34;
                        interior.Pattern = 1;
                        // Leaves the first data cell selected.
                        ri = ws.Range[ws.cells[2, 1], ws.cells[2, 1]];
                        ri.Select();
                    }
                } finally {
                    // Runs in finally, so a partly filled workbook is still shown rather than
                    // Excel staying hidden.
                    excel.Visible = true;
                }
            }
            catch (Exception e)
            {
                SA_DLL.LogErrorW(e.Message, 1);
            }
            // Errors are reported above, so the wait cursor is always reset here.
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Subclasses AxHost only to reach its protected static GetIPictureDispFromPicture, which
        /// turns a .NET Image into an OLE picture for command-bar buttons. Inside CSmsAddin17 this
        /// name refers to this nested type, not System.Drawing.ImageConverter.
        /// </summary>
        public class ImageConverter : AxHost
        {
            public ImageConverter()
                : base(null)
            {
            }

            public static stdole.StdPicture ImageToIPicture(Image image) 
            {
                try
                {
                    // Any conversion failure yields null, which callers assign as the picture.
                    return (stdole.StdPicture)AxHost.GetIPictureDispFromPicture(image);
                }
                catch
                {
                    return null;
                }
            }
        }
    }
}
