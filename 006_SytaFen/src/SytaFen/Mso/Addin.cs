/*
 * Acts as a COM add-in that builds "SQL Assistant" popup menus in the host's command bars and
 * hands menu clicks back to native code. A startup connection stores the host object and starts
 * the native hook. Later calls through IBars build the menus lazily: the first SetMenuItem or
 * UpdateMenus call runs AddMenus. Clicks are routed by HelpContextId, either to native preferences
 * or as WM_COMMAND to the window given by SetMenuWnd. The menus list, the prevPos lookup cache and
 * the isSepar flag carry state from one call to the next, so the order of SetMenuItem calls
 * decides where separators fall.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using Extensibility;
using SytaFen.Utils;

namespace SytaFen.Mso
{
    [Guid("754CF073-ADD0-4E97-880D-1D88D8D514BE")]
    public partial class Addin : IDTExtensibility2, IBars
    {
        /// <summary>
        /// MenuItemClick posts this message with the clicked item's HelpContextId as wParam.
        /// </summary>
        private const uint WM_COMMAND = 0x0111;

        /// <summary>
        /// The host application object, kept only as object. It stays null until a startup
        /// connection, and while it is null AddMenus builds nothing.
        /// </summary>
        private static object app;
        /// <summary>
        /// Set only by a startup connection. It decides whether AddMenus appends the Options and
        /// About items.
        /// </summary>
        private static bool isAddin;
        /// <summary>
        /// Holds every popup that AddMenu created, submenus included, and stays null until the
        /// first one exists. AddMenus treats any non-null list as already built.
        /// </summary>
        private ArrayList menus;
        private ArrayList btns;
        private Microsoft.Office.Core._CommandBarButtonEvents_ClickEventHandler btnClick;
        /// <summary>
        /// Receives the WM_COMMAND posts from MenuItemClick.
        /// </summary>
        private IntPtr menuWnd;
        /// <summary>
        /// Counts the fixed Options and About items at the end of each top-level menu, so submenus
        /// are placed above them. It is 0 until AddMenus adds those items, then 2.
        /// </summary>
        private int menuOffs;
        /// <summary>
        /// Becomes the BeginGroup value of the next new popup. SetMenuItem sets it when called with
        /// itemId 0, so the next menu starts a group.
        /// </summary>
        private bool isSepar;
        /// <summary>
        /// Holds the 1-based control index where the last lookup found a popup by id. AddMenu
        /// checks it first to avoid a full scan.
        /// </summary>
        private int prevPos;

        [DllImport("SytaFen.dll")]
        private static extern void CbtHookInit();

        /// <summary>
        /// MenuItemClick passes 0 for id 101 and 1 for id 102.
        /// </summary>
        [DllImport("SytaFen.dll")]
        private static extern void PrefsShow(byte about);

        public Addin()
        {
        }

        /// <summary>
        /// Deletes the created top-level menus when the object is collected.
        /// </summary>
        ~Addin()
        {
            this.Clear();
        }

        private void LogError(Exception e, string ctx, string msg)
        {
            SA_DLL.LogError(e, ctx, msg);
        }

        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            // Only a startup connection initialises the hook and stores the host; other connect
            // modes leave app null, so AddMenus then returns false.
            if (connectMode == ext_ConnectMode.ext_cm_Startup) try
            {
                isAddin = true;
                app = application;
			
                CbtHookInit();
            }
            catch (Exception e) {
                // SA_DLL.LogError writes the full exception text for any context other than
                // "Connect".
                LogError(e, "OnConnection", "");
            }
        }

        public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
        {
            //Nothing
        }

        public void OnAddInsUpdate(ref Array custom)
        {
            //Nothing
        }

        public void OnStartupComplete(ref Array custom)
        {
            //Nothing
        }

        public void OnBeginShutdown(ref Array custom)
        {
            //Nothing
        }

        /// <summary>
        /// Reuses the popup on menuTop whose HelpContextId is menuId, or creates one before
        /// position menuPos, then sets its caption and enabled state. Any failure, such as a
        /// matching control that is not a popup, ends the call silently.
        /// </summary>
        private void AddMenu(Microsoft.Office.Core.CommandBar menuTop, string menuName, int menuId, int menuState, int menuPos, bool addSepar)
        {
            try
            {
                if (menuTop == null) return;

                int n = menuTop.Controls.Count;
                if (n == 0) return;

                Microsoft.Office.Core.CommandBarPopup menu = null;

                // With id 0 the lookup is skipped, so every call with id 0 adds a new popup.
                if (menuId != 0)
                {
                    // Сначала проверяем меню по предыдущей позиции
                    if ((prevPos > 0) && (prevPos <= n))
                    {
                        // Controls are indexed from 1, hence the range check from 1 to n. Example:
                        // prevPos 3 with no match at control 3 but a match at control 4 reuses
                        // control 4 and leaves prevPos at 4.
                        if (menuTop.Controls[prevPos].HelpContextId == menuId)
                            menu = ((Microsoft.Office.Core.CommandBarPopup)(menuTop.Controls[prevPos]));
                        else if (prevPos < n)
                        {
                            prevPos++;
                            if (menuTop.Controls[prevPos].HelpContextId == menuId)
                                menu = ((Microsoft.Office.Core.CommandBarPopup)(menuTop.Controls[prevPos]));
                        }
                    }

                    if (menu == null)
                    {
                        // This is the full scan. prevPos stays 0 if no control matches.
                        prevPos = 0;
                        foreach (Microsoft.Office.Core.CommandBarControl ctl in menuTop.Controls)
                            if (ctl.HelpContextId == menuId)
                            {
                                menu = (Microsoft.Office.Core.CommandBarPopup)ctl;
                                prevPos = ctl.Index;
                                break;
                            }
                    }
                }

                if (menu == null)
                {
                    // The final true adds the popup as temporary.
                    menu = (Microsoft.Office.Core.CommandBarPopup)(menuTop.Controls.Add(
                        Microsoft.Office.Core.MsoControlType.msoControlPopup, 1, "", menuPos, true));
                    menu.HelpContextId = menuId;
                    menu.BeginGroup = isSepar;
                    // Marks the control after the new popup as the start of a group, which puts a
                    // separator below it.
                    if (addSepar) menuTop.Controls[menuPos + 1].BeginGroup = true;
                    if (menus == null) menus = new ArrayList();
                    menus.Add(menu);
                }

                menu.Caption = menuName;
                // Either of the two low bits disables the menu. Example: state 2 disables it,
                // state 4 leaves it enabled.
                menu.Enabled = (menuState & 3) == 0;
            }
            catch {}
        }

        /// <summary>
        /// Both the picture and the mask come from the same bitmap. The mask is built by
        /// CreateMask.
        /// </summary>
        private void SetMenuIcon(Microsoft.Office.Core.CommandBarButton btn, Bitmap bmp)
        {
            try
            {
                btn.Picture = ImageConverter.ImageToIPicture(bmp);
                btn.Mask = ImageConverter.ImageToIPicture(ImageConverter.CreateMask(bmp));
            }
            catch {}
        }

        //Обработка нажатий на кнопки меню
        private void MenuItemClick(Microsoft.Office.Core.CommandBarButton item, ref bool cancelDefault)
        {
            try
            {
                int n;

                // 101 and 102 are the Options and About items that AddMenus adds.
                switch (item.HelpContextId)
                {
                case 101:
                case 102:
                    PrefsShow((byte)(item.HelpContextId - 101));
                    break;
                default:
                    // Every other id is posted, not sent, so the window handles it after this
                    // handler returns.
                    WIN.PostMessage(menuWnd, WM_COMMAND, (UIntPtr)item.HelpContextId, IntPtr.Zero);

                    // For three ids, those 38, 67 and 68 above 60894 (for example 60932 gives 38),
                    // the clicked item's grandparent gives the menu id. Items with ids above 65535
                    // are then deleted from every recorded popup that has that id.
                    switch (item.HelpContextId - 60894)
                    {
                    case 38:
                    case 67:
                    case 68:
                        //get TopMenu HelpContextId
                        n = ((Microsoft.Office.Core.CommandBarControl)item.Parent.Parent).HelpContextId;

                        //удаляем лишние пункты из менюшек
                        foreach (Microsoft.Office.Core.CommandBarPopup menu in menus)
                            if (menu.HelpContextId == n)
                                // From the end: each delete shifts the later indexes.
                                for (int i = menu.Controls.Count; i > 0; i--)
                                    if (menu.Controls[i].HelpContextId > 65535) menu.Controls[i].Delete(false);
                        break;
                    }
                    break;
                }
            }
            catch {}
        }

        /// <summary>
        /// Reports whether a host object was stored. An exception while checking counts as absent.
        /// </summary>
        private bool GetApp(bool showErr)
        {
            //Проверяем неопределенное состояние при повторном подключении
            try {return app != null;} catch {return false;}
        }

        /// <summary>
        /// Indexing by a bar name that does not exist throws. That case becomes null, so AddMenu
        /// skips the bar.
        /// </summary>
        private Microsoft.Office.Core.CommandBar GetBar(Microsoft.Office.Core.CommandBars bars, string menuName)
        {
            try {return bars[menuName];} catch {return null;}
        }

        /// <summary>
        /// Builds the two top-level popups once: at position 8 on "Menu Bar", and at position 1 on
        /// "Query SQLText" with a separator after it. Both use id 0, so they are always new popups.
        /// </summary>
        private bool AddMenus(bool showErr)
        {
            try
            {
                if (menus != null) return true;
                if (!GetApp(showErr)) return false;

                // Late-bound property read, because app is held only as object.
                Microsoft.Office.Core.CommandBars bars = (Microsoft.Office.Core.CommandBars)
                    app.GetType().InvokeMember("CommandBars", BindingFlags.GetProperty, null, app, null);
                if (bars == null) return false;

                AddMenu(GetBar(bars, "Menu Bar"), "SQL Assistant", 0, 0, 8, false);
                AddMenu(GetBar(bars, "Query SQLText"), "SQL Assistant", 0, 0, 1, true);

                // isSepar is true only for Options, so Options begins a group and About follows it
                // directly.
                if (isAddin) //после полной инициализации плагина
                {
                    foreach (Microsoft.Office.Core.CommandBarPopup menu in menus)
                    {
                        isSepar = true;
                        AddMenuItem(menu, "Options...", 101, 0, IntPtr.Zero);
                        isSepar = false;
                        AddMenuItem(menu, "About...", 102, 0, IntPtr.Zero);
                    }
                    menuOffs = 2;
                }

                // Returns false when neither bar existed, so the next call tries again.
                return menus != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Adds an item, or a submenu when addSubMenuId is nonzero, to every recorded popup whose
        /// id equals menuId, so menuId 0 targets both top-level menus. itemId 0 adds nothing and
        /// only requests a separator before the next item.
        /// </summary>
        public void SetMenuItem(string itemName, int menuId, int itemPos, int itemId, int itemState, int addSubMenuId, IntPtr hBmp)
        {
            try
            {
                if (!AddMenus(false)) return;

                if (itemId != 0)
                {
                    // n is read before the loop, so submenus that AddMenu appends to menus during
                    // the loop are not visited in this call.
                    for (int n = menus.Count, i = 0; i < n; i++)
                    {
                        Microsoft.Office.Core.CommandBarPopup menu = (Microsoft.Office.Core.CommandBarPopup)menus[i];
                        if (menu.HelpContextId == menuId)
                        {
                            // Submenus go at the end, but in a top-level menu they go before
                            // Options and About. Example: 5 controls, the last two being Options
                            // and About, gives position 5 + 1 - 2 = 4, just before Options.
                            if (addSubMenuId == 0)
                                AddMenuItem(menu, itemName, itemId, itemState, hBmp);
                            else
                                AddMenu(menu.CommandBar, itemName, addSubMenuId, itemState,
                                    menu.Controls.Count + 1 - (menuId == 0 ? menuOffs : 0), false);
                        }
                    }
                }
                isSepar = (itemId == 0);
            }
            catch {}
        }

        /// <summary>
        /// A zero handle disables every item except Options and About in all recorded popups. A
        /// nonzero handle re-enables nothing here.
        /// </summary>
        public void SetMenuWnd(IntPtr wnd)
        {
            try
            {
                menuWnd = wnd;

                if ((wnd == IntPtr.Zero) && (menus != null))
                    foreach (Microsoft.Office.Core.CommandBarPopup menu in menus)
                        foreach (Microsoft.Office.Core.CommandBarControl ctl in menu.Controls)
                            ctl.Enabled = (ctl.HelpContextId == 101) || (ctl.HelpContextId == 102);
            }
            catch {}
        }

        /// <summary>
        /// Deletes only the top-level popups (id 0); submenus go with them. Afterwards menus is
        /// empty but not null, so AddMenus will not build again. If menus was never built, the
        /// first access throws and the catch ends the call.
        /// </summary>
        public void Clear()
        {
            try
            {
                foreach (Microsoft.Office.Core.CommandBarPopup menu in menus)
                    if (menu.HelpContextId == 0) menu.Delete(false);
                menus.Clear();
                btns.Clear();
            }
            catch {}
        }

        /// <summary>
        /// Shows the main-bar popup when isTop is set and the context-bar popup when isCtx is set.
        /// Example: isTop true and isCtx false shows only the popup on "Menu Bar".
        /// </summary>
        public void UpdateMenus(IntPtr wnd, bool isTop, bool isCtx, bool isToolbar)
        {
            try
            {
                if (!AddMenus(true)) return;

                foreach (Microsoft.Office.Core.CommandBarPopup menu in menus)
                    if (menu.HelpContextId == 0)
                        menu.Visible =
                            (isTop && (menu.Parent.Type == Microsoft.Office.Core.MsoBarType.msoBarTypeMenuBar) ||
                            (isCtx && (menu.Parent.Type == Microsoft.Office.Core.MsoBarType.msoBarTypePopup)));
            }
            catch {}
        }

        /// <summary>
        /// Toolbar items are not handled by this class. The call does nothing.
        /// </summary>
        public void SetToolbarItem(string itemName, int itemId, int itemState, IntPtr hBmp)
        {
            //none
        }
    }
}
