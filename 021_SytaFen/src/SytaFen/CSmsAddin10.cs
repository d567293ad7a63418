/*
 * Builds "SQL Assistant" popup menus in the host's menu bar and several context bars, then
 * forwards their clicks as posted WM_COMMAND messages to a window set through SetMenuWnd. The
 * constructor gets the shared DTE once. SetMenuItem and UpdateMenus each call AddMenus first,
 * which builds the top-level popups on first use and stores them in the static menus list.
 * SetMenuItem then adds buttons or submenus into every popup whose ID matches. The isSepar flag
 * carries a pending separator from one call to the next item created, and prevPos caches where
 * AddMenu last found a popup.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using Extensibility;
using DTE2 = EnvDTE80.DTE2;
using EnvDTE80;
using stdole;
using Microsoft.VisualStudio.CommandBars;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Menus = Microsoft.VisualStudio.CommandBars;
using SytaFen.Utils;

namespace SytaFen
{
    [ClassInterface(ClassInterfaceType.None), Guid("754CF073-05B3-4E97-880D-1D88D8D524BE")]
    public partial class CSmsAddin10 : IBars, IFileOperations
    {
        #region ImageConverter
        /// <summary>
        /// Derives from AxHost only to reach its protected static GetIPictureDispFromPicture.
        /// </summary>
        public class ImageConverter : AxHost
        {
            public ImageConverter() : base((string)null) { }

            public static StdPicture ImageToIPicture(Image image)
            {
                // If conversion fails, null is returned, so the caller assigns a null picture.
                try
                {
                    return (StdPicture)AxHost.GetIPictureDispFromPicture(image);
                }
                catch
                {
                    return null;
                }
            }
        }
        #endregion

        /// <summary>
        /// Static and shared by every instance; only a constructor that finds it still null looks
        /// it up.
        /// </summary>
        public static DTE2 dte = null;
        /// <summary>
        /// Holds every popup AddMenu creates, both top-level and submenus; it stays null until the
        /// first one is made, and AddMenus treats non-null as already built.
        /// </summary>
        private static ArrayList menus = null;
        private ArrayList btns;
        /// <summary>
        /// Target window for forwarded clicks; 0 means none.
        /// </summary>
        private int menuWnd;
        private _CommandBarButtonEvents_ClickEventHandler btnClick;

        #region Menu functions
        [DllImport("SytaFen.dll", EntryPoint = "CbtHookInit")]
        private static extern void CbtHookInit();

        /// <summary>
        /// Receives 0 for Options (ID 101) and 1 for About (ID 102).
        /// </summary>
        [DllImport("SytaFen.dll", EntryPoint = "PrefsShow")]
        private static extern void PrefsShow(byte about);

        /// <summary>
        /// Only the first instance to see a null dte does the lookups and the hook setup.
        /// </summary>
        public CSmsAddin10()
        {
            if (dte == null)
            {
                try
                {
                    dte = (DTE2)Package.GetGlobalService(typeof(SDTE));
                }
                catch
                {
                    // Fallback when the service lookup throws, taking the running DTE from the
                    // running object table; with none running dte stays null.
                    try
                    {
                        dte = (DTE2)Marshal.GetActiveObject("VisualStudio.DTE.10.0");
                    }
                    catch
                    {
                    }
                }

                // Hook window creation to fix menu layout problem with Windows 7/8
                try { CbtHookInit(); }
                catch { }
            }
        }

        private void LogError(Exception e, string ctx, string msg)
        {
            UTL.LogError(e, ctx, msg);
        }

        /// <summary>
        /// IDs are kept as decimal text in Tag; an empty Tag reads as 0, which is also the ID of
        /// the top-level popups.
        /// </summary>
        private static int GetID(CommandBarControl ctl)
        {
            if (ctl.Tag == "")
                return 0;
            else
                return int.Parse(ctl.Tag);
        }

        private static void SetID(CommandBarControl ctl, int id)
        {
            ctl.Tag = id.ToString();
        }

        /// <summary>
        /// Number of fixed trailing items (Options, About) left out of position calculations;
        /// AddMenus sets it to 2 once they exist.
        /// </summary>
        private int menuOffs = 0;
        /// <summary>
        /// When set, the next popup created starts a new group; SetMenuItem sets it when called
        /// with itemId 0.
        /// </summary>
        private bool isSepar = false;
        /// <summary>
        /// One-based index of the last control matched by ID, used as a search hint.
        /// </summary>
        private int prevPos = 0;

        // Create CommandBarPopup
        private void AddMenu(CommandBar menuTop, string menuName, int menuId, int menuState, int menuPos, bool addSepar)
        {
            try
            {
                // Nothing is added to a missing bar or an empty one.
                if (menuTop == null)
                    return;
                int count = menuTop.Controls.Count;
                if (count == 0)
                    return;

                CommandBarPopup popup = null;
                if (menuId != 0)
                {
                    // Optimize search: assume that items are added consequently and menu is already exists in 50% of cases
                    if (prevPos > 0 && prevPos <= count)
                    {
                        // Tries the cached index, then the one after it; with prevPos 3 and count
                        // 5 it checks 3, then 4, leaving prevPos at 4 even on a miss.
                        if (GetID(menuTop.Controls[prevPos]) == menuId)
                        {
                            popup = (CommandBarPopup)menuTop.Controls[prevPos];
                        }
                        else
                        {
                            if (prevPos < count)
                                if (GetID(menuTop.Controls[++prevPos]) == menuId)
                                    popup = (CommandBarPopup)menuTop.Controls[prevPos];
                        }
                    }

                    if (popup == null)
                    {
                        // Reset so that a full miss leaves no stale hint.
                        prevPos = 0;
                        foreach (CommandBarControl ctl in menuTop.Controls)
                            if (GetID(ctl) == menuId)
                            {
                                popup = (CommandBarPopup)ctl;
                                prevPos = ctl.Index;
                                break;
                            }
                    }
                }

                if (popup == null)
                {
                    // Added as a temporary control before position menuPos, so it is not kept in
                    // the host's saved layout.
                    popup = (CommandBarPopup)menuTop.Controls.Add(MsoControlType.msoControlPopup, 1, "", menuPos, true);
                    SetID(popup, menuId);
                    popup.BeginGroup = isSepar;
                    // The control that now follows the new popup starts a group, giving a
                    // separator below it.
                    if (addSepar)
                        menuTop.Controls[menuPos + 1].BeginGroup = true;

                    if (menus == null)
                        menus = new ArrayList();
                    menus.Add(popup);
                }

                // Caption and state are reapplied to an existing popup too, so repeated calls
                // rename and re-enable it.
                popup.Caption = menuName;
                // Only the low two bits count: state 0 or 4 enables, while 1, 2 or 3 disables.
                popup.Enabled = (menuState & 3) == 0;  // disable if any state except enabled
            }
            catch
            {
            }
        }

        // Set icon from input bitmap and make transparent color instead of one at right-top
        private static void SetMenuIcon(CommandBarButton btn, Bitmap bmp)
        {
            try
            {
                // Copied to 24-bit RGB; the top-right pixel's color is then the key, and every
                // pixel equal to it is repainted.
                Bitmap tmp = bmp.Clone(new Rectangle(0, 0, bmp.Width, bmp.Height), System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                Color transp = tmp.GetPixel(tmp.Width - 1, 0);
                for (int x = 0; x < tmp.Width; x++)
                    for (int y = 0; y < tmp.Height; y++)
                        if (tmp.GetPixel(x, y) == transp)
                            tmp.SetPixel(x, y, Color.FromArgb(0, 254, 0)); // same as in AddMenuItem()

                // The temporary copy is disposed only after its picture has been assigned.
                btn.Picture = ImageConverter.ImageToIPicture(tmp);
                tmp.Dispose();
            }
            catch
            {
            }
        }

        // Handle menu item click (forward it to laucnhcher app)
        private void MenuItemClick(CommandBarButton item, ref bool cancelDefault)
        {
            try
            {
                int id = GetID(item);

                switch (id)
                {
                    // Options/about
                    case 101:
                    // 101 maps to PrefsShow(0) and 102 to PrefsShow(1).
                    case 102:
                        PrefsShow((byte)(id - 101));
                        break;

                    // Main menu items
                    default:
                        // Every other ID goes to menuWnd as the WM_COMMAND wParam without waiting.
                        WIN.PostMessage(menuWnd, WIN.WM_COMMAND, id, 0);

                        // History reset
                        int addId = id - 60894;
                        if (addId == 38 || addId == 67 || addId == 68)
                        {
                            // The item's bar belongs to a popup control whose ID names the submenu
                            // to clear.
                            int subMenuId = GetID((CommandBarControl)item.Parent.Parent);
                            // The same submenu ID exists once under each top-level menu, so every
                            // copy is cleared.
                            // Walked from the end, so a deletion shifts no control still to be read.
                            foreach (CommandBarPopup popup in menus)
                                if (GetID(popup) == subMenuId)
                                    for (int i = popup.Controls.Count; i >= 1; i--)
                                    {
                                        // IDs above 0xFFFF mark history entries; lower IDs are
                                        // kept.
                                        if (GetID(popup.Controls[i]) > 0xFFFF) // delete history items
                                            popup.Controls[i].Delete(false);
                                    }
                        }
                        break;
                }
            }
            catch
            {
            }
        }
        #endregion

        #region IBars implementation
        /// <summary>
        /// By default it looks up the bar through the name indexer; with fromBack it scans from the
        /// last bar and returns the highest-indexed one with that name. It returns null when none
        /// is found or on any error.
        /// </summary>
        private CommandBar GetBar(string menuName, bool fromBack = false)
        {
            try
            {
                CommandBars menuBars = (CommandBars)dte.CommandBars;
                if (!fromBack)
                    return ((CommandBars)dte.CommandBars)[menuName]; // MenuBar/"SQL Editor Context Menu";
                for (int i = menuBars.Count; i >= 1; i--)
                    if (menuBars[i].Name == menuName)
                        return menuBars[i];
            }
            catch
            {
            }
            return null;
        }

        private bool AddMenus()
        {
            try
            {
                if (menus != null)
                    return true;

                // All five popups get ID 0. The menu bar entry goes before position 5, and each
                // context-menu entry goes first with a separator after it.
                AddMenu(GetBar("MenuBar"), "SQL Assistant", 0, 0, 5, false);
                AddMenu(GetBar("SQL Files Editor Context"), "SQL Assistant", 0, 0, 1, true);
                AddMenu(GetBar("Code Window"), "SQL Assistant", 0, 0, 1, true);
                AddMenu(GetBar("Query SQL Pane"), "SQL Assistant", 0, 0, 1, true);
                AddMenu(GetBar("Sql Editor Context Menu", true), "SQL Assistant", 0, 0, 1, true);

                // Add options & about
                foreach (CommandBarPopup popupMenu in menus)
                {
                    isSepar = true;
                    AddMenuItem(popupMenu, "Options...", 101, 0, 0);
                    isSepar = false;
                    AddMenuItem(popupMenu, "About...", 102, 0, 0);
                }

                menuOffs = 2; // two final separator items (bottom: options and about), don't include in index calc
                return menus != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Adds to every popup whose ID equals menuId, so an item reaches each copy of that menu.
        /// An itemId of 0 adds nothing but sets isSepar for the next item, and a nonzero
        /// addSubMenuId makes a submenu instead of a button.
        /// </summary>
        public void SetMenuItem(string itemName, int menuId, int itemPos, int itemId,
            int itemState, int addSubMenuId, int hBmp)
        {
            try
            {
                if (!AddMenus())
                    return;

                if (itemId != 0)
                {
                    // Counted before the loop, so popups AddMenu appends during it are not
                    // visited.
                    int menusCount = menus.Count;

                    for (int menu = 0; menu < menusCount; menu++)
                    {
                        CommandBarPopup popup = (CommandBarPopup)menus[menu];
                        if (GetID(popup) == menuId)
                        {
                            if (addSubMenuId == 0)
                            {
                                AddMenuItem(popup, itemName, itemId, itemState, hBmp);
                            }
                            else
                            {
                                // Top-level menus insert before Options: with 5 controls, 5+1-2=4
                                // puts it ahead of control 4 (Options). Submenus append at
                                // Count+1.
                                AddMenu(popup.CommandBar, itemName, addSubMenuId, itemState, 
                                        popup.Controls.Count + 1 - (menuId != 0 ? 0 : menuOffs), false);
                            }
                        }
                    }
                }
                isSepar = itemId == 0;
            }
            catch
            {
            }
        }

        /// <summary>
        /// A zero window disables everything but Options and About in every popup; a nonzero one
        /// only stores the handle and re-enables nothing.
        /// </summary>
        public void SetMenuWnd(int wnd)
        {
            try
            {
                menuWnd = wnd;

                if (wnd == 0 && menus != null)
                    foreach (CommandBarPopup popup in menus)
                        foreach (CommandBarControl ctl in popup.Controls)
                        {
                            int id = GetID(ctl);
                            ctl.Enabled = id == 101 || id == 102; // about & prefs only
                        }
            }
            catch
            {
            }
        }

        public void Clear()
        {
            try
            {
                // Only top-level popups (ID 0) are hidden; submenus stay as they are.
                foreach (CommandBarPopup popupMenu in menus)
                    if (GetID(popupMenu) == 0)
                        popupMenu.Visible = false;
                btns.Clear();
            }
            catch
            {
            }
        }

        public void UpdateMenus(int wnd, byte isTop, byte isCtx)
        {
            try
            {
                if (!AddMenus())
                    return;

                // A top-level popup is shown in the menu bar when isTop is nonzero, and in
                // popup-type bars when isCtx is nonzero.
                foreach (CommandBarPopup popupMenu in menus)
                    if (GetID(popupMenu) == 0) // options & about submenu
                        popupMenu.Visible = isTop != 0 && popupMenu.Parent.Type == MsoBarType.msoBarTypeMenuBar ||
                            isCtx != 0 && popupMenu.Parent.Type == MsoBarType.msoBarTypePopup;
            }
            catch
            {
            }
        }
        #endregion

        #region IFileOperations implementation

        public void OpenFile(string filename)
        {
            dte.ItemOperations.OpenFile(filename);
        }
        #endregion
    }
}
