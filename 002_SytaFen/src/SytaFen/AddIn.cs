/*
 * Builds and maintains the SQL Assistant menus, context menus, toolbar and results-grid commands
 * in the host's command bars for an outside caller. Callers push items one at a time through
 * SetMenuItem and SetToolbarItem. Each call first runs AddMenus, which finds the host object and,
 * only on first use, creates the toolbar, the grid popup and the top-level popups. Items are
 * matched to existing controls by a numeric id stored in Tag or HelpContextId, so repeated calls
 * update controls in place. Clicks go as WM_COMMAND to the window from SetMenuWnd; grid commands
 * go through QueryStatus and Exec.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using Extensibility;
using EnvDTE;
using EnvDTE80;
using System.Windows.Forms;
using Microsoft.VisualStudio.CommandBars;
using SytaFen.Utils;

namespace SytaFen
{
  /// <summary>
  /// Add-in entry object, exposed to COM under a fixed GUID. isSepar and prevPos are written by one
  /// call and read by the next, so items sent in menu order are found near prevPos without a full
  /// scan.
  /// </summary>
  [Guid("754CF073-05B3-4E97-880D-1D88D8D514BE")]
  public class CSmsAddin : IDTExtensibility2, IBars, IFileOperations, IDTCommandTarget
  {
    /// <summary>
    /// Host application object, shared by every instance; set by SetDTE and null until OnConnection
    /// or GetApp succeeds.
    /// </summary>
    private static DTE dte = null;

    // SSMS 2012-
    private static AddIn addIn = null;
    /// <summary>
    /// True when control ids are stored as text in Tag rather than in HelpContextId; decided in
    /// SetDTE from the host version.
    /// </summary>
    private static bool newCmd = false;
    /// <summary>
    /// Every popup created by AddMenu: the main-menu popup, the context-menu popups and any
    /// sub-menus. Null until the first popup is made, and AddMenus uses that null as its
    /// not-built-yet test.
    /// </summary>
    private ArrayList menus;
    /// <summary>
    /// Toolbar buttons created by AddButtonItem; Clear empties it.
    /// </summary>
    private ArrayList btns;
    /// <summary>
    /// Grid popup buttons from AddGridMenu; they are deleted and rebuilt while gridMenu is still
    /// null.
    /// </summary>
    private ArrayList gridMenus;
    private _CommandBarButtonEvents_ClickEventHandler btnClick;

    /// <summary>
    /// Window that receives WM_COMMAND for clicked items; IntPtr.Zero means none, and SetMenuWnd
    /// then disables all but Options and About.
    /// </summary>
    private IntPtr menuWnd = IntPtr.Zero;
    /// <summary>
    /// Number of fixed trailing items (Options and About) in each top-level popup. It is 0 until
    /// AddMenus appends them, then 2, and it is subtracted from insert positions so new items land
    /// above them.
    /// </summary>
    private int menuOffs = 0;
    /// <summary>
    /// Set when the last item sent was a separator (id 0); the next control created copies it into
    /// BeginGroup.
    /// </summary>
    private bool isSepar = false;
    private CommandBar toolbar;
    private CommandBarPopup gridMenu;
    /// <summary>
    /// 1-based index of the last control matched by a lookup, shared by AddMenu, AddButtonItem and
    /// AddMenuItem.
    /// </summary>
    private int prevPos = 0;
    /// <summary>
    /// Whether the last UpdateMenus call asked for context menus; SetMenuWnd combines it with the
    /// window.
    /// </summary>
    private bool hasCtx = false;

    public CSmsAddin()
    {
      // One click delegate, kept in a field, serves every button.
      btnClick = MenuItemClick;
    }

    private void LogError(Exception e, string ctx, string msg)
    {
      SA_DLL.LogError(e, ctx, msg);
    }

    /// <summary>
    /// Stores the host object, initialises SSMS_IDE with it and sets newCmd from the major version.
    /// "11.0" gives 11, which lies in 10..99, so newCmd is true; "9.0" gives 9, so it stays false.
    /// </summary>
    private void SetDTE(object app)
    {
      dte = (DTE)app;
      if (dte != null)
      {
        string ver = dte.Version;
        SSMS_IDE.Init(dte);
        int major = int.Parse(ver.Substring(0, ver.IndexOf('.')));
        newCmd = major >= 2010 || (major < 100 && major >= 10);
      }
    }

    /// <summary>
    /// Only the startup connect mode is handled. The add-in object and its DTE are captured, and
    /// any exception is discarded.
    /// </summary>
    public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
    {
      if(connectMode != ext_ConnectMode.ext_cm_Startup)
        return;
      try
      {
        addIn = (AddIn)addInInst;
        SetDTE(addIn.DTE);
      }
      catch { }
    }

    public void OnStartupComplete(ref Array custom)
    {
    }

    public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
    {
    }

    public void OnAddInsUpdate(ref Array custom)
    {
    }

    public void OnBeginShutdown(ref Array custom)
    {
    }

    /// <summary>
    /// Adds or updates one entry. itemId 0 marks a separator: nothing is added, only isSepar is set
    /// for the next entry. Otherwise every popup whose id equals menuId gets the entry, so menuId 0
    /// reaches the main menu and each context menu at once. A non-zero addSubMenuId adds a sub-menu
    /// at the end instead, in front of Options and About in top-level popups.
    /// </summary>
    public void SetMenuItem(string itemName, int menuId, int itemPos, int itemId, int itemState, int addSubMenuId, IntPtr hBmp)
    {
      try
      {
        if (!AddMenus()) return;
        if (itemId != 0)
        {
          // Find a menu with given id
          int j = menus.Count;
          for (int i = 0; i < j; i++)
          {
            CommandBarPopup menu = (CommandBarPopup)menus[i];
            if (GetID(menu) == menuId)
            {
              // Add an item to this menu
              if (addSubMenuId == 0)
                AddMenuItem(menu, itemName, itemId, itemState, hBmp);

              // Add a sub-menu to this menu
              else
                AddMenu(menu.CommandBar, itemName, addSubMenuId, itemState, menu.Controls.Count + 1 - (menuId == 0 ? menuOffs : 0), false);
            }
          }
        }
        isSepar = itemId == 0; // Last was a separator
      }
      catch { }
    }

    /// <summary>
    /// Records the target window and adjusts enabled state and context visibility. With no window,
    /// every control in each popup is disabled except ids 101 and 102. Re-enabling comes from the
    /// Enabled value that each Add method writes when items are set again.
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
          // Disable all except Options & About
          foreach (CommandBarPopup menu in menus)
            foreach (CommandBarControl ctrl in menu.Controls)
            {
              var cmd = GetID(ctrl);
              ctrl.Enabled = cmd == 101 || cmd == 102;
            }
        }

        // Show or hide context menus
        foreach (CommandBarPopup menu in menus)
        {
          // Only id-0 popups hanging off a popup bar are context menus; the main-menu popup sits
          // on the menu bar and is left alone here.
          if (GetID(menu) == 0 && menu.Parent.Type == MsoBarType.msoBarTypePopup)
            menu.Visible = hasCtx && wnd != IntPtr.Zero;
        }
      }
      catch { }
    }

    /// <summary>
    /// Shows the main-menu popup when isTop, the context popups when isCtx and the toolbar when
    /// isToolbar; isCtx is remembered for SetMenuWnd.
    /// </summary>
    public void UpdateMenus(IntPtr wnd, bool isTop, bool isCtx, bool isToolbar)
    {
      try
      {
        if (!AddMenus()) return;
        hasCtx = isCtx;
        foreach (CommandBarPopup menu in menus)
        {
          if (GetID(menu) == 0)
            menu.Visible = (isTop && menu.Parent.Type == MsoBarType.msoBarTypeMenuBar) || (isCtx && menu.Parent.Type == MsoBarType.msoBarTypePopup);
        }
        toolbar.Visible = isToolbar;
      }
      catch { }
    }

    public void OpenFile(string filename)
    {
      dte.ItemOperations.OpenFile(filename, EnvDTE.Constants.vsViewKindPrimary);
    }

    /// <summary>
    /// Toolbar counterpart of SetMenuItem: id 0 only sets isSepar, and items without a bitmap are
    /// not added, so every toolbar button made here has an icon.
    /// </summary>
    public void SetToolbarItem(string itemName, int itemId, int itemState, IntPtr hBmp)
    {
      if (itemId == 0)
      { // Separator
        isSepar = true;
        return;
      }
      if (!AddMenus() || toolbar == null || hBmp == IntPtr.Zero)
        return;
      AddButtonItem(toolbar, itemName, itemId, itemState, hBmp);
      isSepar = false;
    }

    /// <summary>
    /// Reads the id written by SetID. In Tag mode an empty tag reads as 0, the same id the SQL
    /// Assistant popups carry.
    /// </summary>
    private static int GetID(CommandBarControl ctl)
    {
      if (newCmd) // Id in Tag property for SSMS 2012
      {
        if (ctl.Tag == "") return 0;
        return int.Parse(ctl.Tag);
      }
      return ctl.HelpContextId;
    }

    private static void SetID(CommandBarControl ctl, int id)
    {
      if (newCmd) // Id in Tag property for SSMS 2012
        ctl.Tag = id.ToString();
      else
        ctl.HelpContextId = id;
    }

    /// <summary>
    /// Finds or inserts a popup in menuTop and sets its caption and enabled state. A non-zero
    /// menuId is looked up at prevPos, then at prevPos+1, then by a full scan. menuId 0 is never
    /// looked up, so each call with 0 inserts a new popup at menuPos. addSepar starts a group at
    /// the control that follows the new popup.
    /// </summary>
    private void AddMenu(CommandBar menuTop, string menuName, int menuId, int menuState, int menuPos, bool addSepar)
    {
      try
      {
        if (menuTop == null) 
          return;
        int cnt = menuTop.Controls.Count;
        if (cnt == 0)
          return;

        // Find menu in menuTop
        CommandBarPopup menu = null;
        if (menuId != 0)
        { // Try previous or next item
          if (prevPos > 0 && prevPos <= cnt)
          {
            if (GetID(menuTop.Controls[prevPos]) == menuId)
              menu = (CommandBarPopup)menuTop.Controls[prevPos];
            else if (prevPos < cnt)
            {
              prevPos++;
              if (GetID(menuTop.Controls[prevPos]) == menuId)
                menu = (CommandBarPopup)menuTop.Controls[prevPos];
            }
          }
          if (menu == null)
          { // Find menu control with HelpContextId == menuId
            prevPos = 0;
            foreach (CommandBarControl ctl in menuTop.Controls)
            {
              if (GetID(ctl) == menuId)
              {
                menu = (CommandBarPopup)ctl;
                prevPos = ctl.Index;
                break;
              }
            }
          }
        }

        // If not found, insert a new menu into menuTop
        if (menu == null)
        {
          menu = (CommandBarPopup)menuTop.Controls.Add(MsoControlType.msoControlPopup, 1, "", menuPos, true);
          SetID(menu, menuId);
          menu.BeginGroup = isSepar;
          if (addSepar)
            menuTop.Controls[menuPos + 1].BeginGroup = true;
          if (menus == null)
            menus = new ArrayList();
          menus.Add(menu);
        }

        // Set caption and flags
        menu.Caption = menuName;
        // State bits 0x1 and 0x2 each disable: state 2 gives 2 & 3 = 2, not 0, so the popup is
        // disabled, while state 8 gives 0 and stays enabled.
        menu.Enabled = (menuState & (0x1|0x2)) == 0;
      }
      catch { }
    }

    /// <summary>
    /// Finds or adds a toolbar button by itemId, using the same prevPos lookup as AddMenu. A new
    /// button goes after the last control and gets the icon, id, group flag and shared click
    /// handler, and it is kept in btns.
    /// </summary>
    private void AddButtonItem(CommandBar menu, string itemName, int itemId, int itemState, IntPtr hBmp)
    {
      try
      {
        if (menu == null)
          return;
        int cnt = menu.Controls.Count;
        CommandBarButton button = null;
        if (prevPos > 0 && prevPos <= cnt)
        {
          if (GetID(menu.Controls[prevPos]) == itemId)
            button = (CommandBarButton)menu.Controls[prevPos];
          else if (prevPos < cnt)
          {
            prevPos++;
            if (GetID(menu.Controls[prevPos]) == itemId)
              button = (CommandBarButton)menu.Controls[prevPos];
          }
        }
        if (button == null)
        { // Search for button with HelpContextId == itemId
          prevPos = 0;
          foreach (CommandBarControl ctl in menu.Controls)
          {
            if (GetID(ctl) == itemId)
            {
              button = (CommandBarButton)ctl;
              prevPos = ctl.Index;
              break;
            }
          }
        }

        if (button == null)
        {
          cnt++;
          button = (CommandBarButton)menu.Controls.Add(MsoControlType.msoControlButton, 1, "", cnt, true);
          button.Style = MsoButtonStyle.msoButtonIconAndCaption;
          if (hBmp != IntPtr.Zero)
            SetMenuIcon(button, Image.FromHbitmap(hBmp));
          SetID(button, itemId);
          button.BeginGroup = isSepar;
          button.Click += new _CommandBarButtonEvents_ClickEventHandler(btnClick);
          if (btns == null)
            btns = new ArrayList();
          btns.Add(button);
        }
        else if (hBmp != IntPtr.Zero && (itemId == 60899 || itemId == 60900))
        { // Reset his bitmap
          // For ids 60899 and 60900 an existing button's icon is replaced on every call; other
          // existing buttons keep the icon they were made with.
          SetMenuIcon(button, Image.FromHbitmap(hBmp));
        }
        button.Enabled = (itemState & (0x1|0x2)) == 0;
        // Bit 0x8 selects the pressed state; in Tag mode no state is written.
        if (newCmd)
        { 
          if ((itemState & 0x8) != 0)
          {
          }
        }
        else
          button.State = (itemState & 0x8) == 0 ? MsoButtonState.msoButtonUp : MsoButtonState.msoButtonDown;
      }
      catch { }
    }

    /// <summary>
    /// Finds or adds an item in one popup with the prevPos lookup shared by the other Add methods,
    /// then writes caption, shortcut text and state.
    /// </summary>
    private void AddMenuItem(CommandBarPopup menu, string itemName, int itemId, int itemState, IntPtr hBmp)
    {
      try
      {
        if (menu == null)
          return;
        CommandBarControls items = menu.Controls;
        int cnt = items.Count;
        CommandBarButton button = null;
        if (prevPos > 0 && prevPos <= cnt)
        {
          if (GetID(items[prevPos]) == itemId)
            button = (CommandBarButton)items[prevPos];
          else if (prevPos < cnt)
          {
            prevPos++;
            if (GetID(items[prevPos]) == itemId)
              button = (CommandBarButton)items[prevPos];
          }
        }
        if (button == null)
        { // Search for item with id == itemId
          prevPos = 0;
          foreach (CommandBarControl ctl in items)
          {
            if (GetID(ctl) == itemId)
            {
              button = (CommandBarButton)ctl;
              prevPos = ctl.Index;
              break;
            }
          }
        }

        if (button == null)
        {
          // New items go at the end, above Options and About in a top-level menu (id 0); in menu
          // 8 in front of the last item once it holds more than one.
          cnt++;
          if (GetID(menu) == 0)
            cnt -= menuOffs;
          if (GetID(menu) == 8 && cnt > 1)
            cnt--;
          // Example: a top-level popup holding only Options and About has cnt 2, so 2 + 1 - 2 = 1
          // places the item first, above both.
          button = (CommandBarButton)items.Add(MsoControlType.msoControlButton, 1, "", cnt, true);
          button.Style = MsoButtonStyle.msoButtonIconAndCaption;
          if (hBmp != IntPtr.Zero)
            SetMenuIcon(button, Image.FromHbitmap(hBmp));
          SetID(button, itemId);
          button.BeginGroup = isSepar;
          button.Click += btnClick;
          // Controls are 1-based, so Count - 1 is the control before the last; with Options and
          // About at the end, that is Options.
          if (itemId == 60901 && GetID(menu) == 0)
            ((CommandBarButton)menu.Controls[menu.Controls.Count - 1]).BeginGroup = true;
        }
        else if (hBmp != IntPtr.Zero && (itemId == 60899 || itemId == 60900))
        { // Reset his bitmap
          SetMenuIcon(button, Image.FromHbitmap(hBmp));
        }

        // Text after a tab is the shortcut text: "Find\tCtrl+F" gives "Find" and "Ctrl+F".
        int tab = itemName.IndexOf('\t');
        if (tab < 0)
          button.Caption = itemName;
        else
        {
          button.Caption = itemName.Substring(0, tab);
          button.ShortcutText = itemName.Substring(tab + 1);
        }
        button.Enabled = (itemState & (0x1|0x2)) == 0;
        // Pressed state from bit 0x8 is written only outside Tag mode.
        if (!newCmd)
          button.State = (itemState & 0x8) == 0 ? MsoButtonState.msoButtonUp : MsoButtonState.msoButtonDown;
      }
      catch { }
    }

    /// <summary>
    /// Gives a button its icon and disposes bmp afterwards in every case. In Tag mode a 24-bit copy
    /// is made, and every pixel matching the top-right corner colour is repainted (0, 254, 0), with
    /// no mask. Otherwise the bitmap is used directly, with a mask from CreateMask.
    /// </summary>
    private static void SetMenuIcon(CommandBarButton btn, Bitmap bmp)
    {
      try
      {
        if (newCmd)
        { // For SSMS 2012
          var clone = bmp.Clone(new Rectangle(0, 0, bmp.Width, bmp.Height), System.Drawing.Imaging.PixelFormat.Format24bppRgb);
          // Will clear transparent background
          var bkColor = clone.GetPixel(clone.Width - 1, 0);
          for (int x = 0; x < clone.Width; x++)
          {
            for (int y = 0; y < clone.Height; y++)
            {
              if (clone.GetPixel(x, y) == bkColor)
              {
                clone.SetPixel(x, y, Color.FromArgb(0, 254, 0));
              }
            }
          }
          btn.Picture = ImageConverter.ImageToIPicture(clone);
          clone.Dispose();
        }
        else
        {
          btn.Picture = ImageConverter.ImageToIPicture(bmp);
          using (Bitmap mask = ImageConverter.CreateMask(bmp))
            btn.Mask = ImageConverter.ImageToIPicture(mask);
        }
      }
      catch { }
      // The pictures are copies, so the bitmap made from the handle goes here.
      bmp.Dispose();
    }

    /// <summary>
    /// Shared Click handler for every created button and item; the id read back from the control
    /// chooses the action.
    /// </summary>
    private void MenuItemClick(CommandBarButton item, ref bool cancelDefault)
    {
      try
      {
        int itemId = GetID(item);
        switch (itemId)
        {
          case 101: // Options menu item
            // With no target window, Options opens the preferences directly with 0.
            if (menuWnd != IntPtr.Zero)
              WIN.PostMessage(menuWnd, WIN.WM_COMMAND, (UIntPtr)61039, IntPtr.Zero);
            else
              SA_DLL.PrefsShow(0);
            break;

          case 102: // About menu item
            // 102 - 101 gives 1, so About opens the preferences with 1, where Options uses 0.
            SA_DLL.PrefsShow((byte)(itemId - 101));
            break;
          
          default:
            // Any other id is forwarded unchanged as WM_COMMAND to menuWnd.
            WIN.PostMessage(menuWnd, WIN.WM_COMMAND, (UIntPtr)itemId, IntPtr.Zero);
            // Offsets 38, 67 and 68 are ids 60932, 60961 and 60962. For these, controls with ids
            // above 65535 are removed from each popup whose id matches the popup holding the
            // clicked item.
            switch (itemId - 60894)
            {
              case 38:
              case 67:
              case 68:
                var parentId = GetID((CommandBarControl)item.Parent.Parent);
                foreach (CommandBarPopup menu in menus)
                {
                  if (GetID(menu) == parentId)
                  {
                    // Delete all submenu controls, from the last, so deleting skips none
                    for (int i = menu.Controls.Count; i > 0; i--)
                      if (GetID(menu.Controls[i]) > 65535)
                        menu.Controls[i].Delete(false);
                  }
                }
                break;
            }
            break;
        }
      }
      catch { }
    }

    /// <summary>
    /// Locates the host object when OnConnection did not supply one. It reads the static
    /// ExtensibilityModel property of ServiceCache from the first of two assemblies that resolves.
    /// If neither resolves, it asks the static serviceProvider field of DesignerServiceManager for
    /// a _DTE. Returns whether dte is set; any exception gives false.
    /// </summary>
    private bool GetApp()
    {
      try
      {
        if (dte != null)
          return true;

        string name = "Microsoft.SqlServer.Management.UI.VSIntegration.ServiceCache";
        // Try 2012 assembly
        Type type = Type.GetType(name + ",Microsoft.SqlServer.SqlTools.VSIntegration");
        if (type == null)
          // Try 2008 assembly
          type = Type.GetType(name + ",Microsoft.SqlServer.Express.VSIntegration");
        if (type == null)
        {
          // Try newer Management Studio ("Vs2010Ex")
          type = Type.GetType("Microsoft.VSDesigner.Common.DesignerServiceManager, " + REF.AsmQualifiedName("Microsoft.VSDesigner.dll"));
          if (type != null)
          {
            FieldInfo field = type.GetField("serviceProvider", REF.bfAll | BindingFlags.FlattenHierarchy);
            if (field != null)
            {
              IServiceProvider prov = (IServiceProvider)field.GetValue(null);
              if (prov != null)
                SetDTE(prov.GetService(typeof(_DTE)));
            }
          }
          return dte != null;
        }
        PropertyInfo prop = type.GetProperty("ExtensibilityModel");
        if (prop != null)
          SetDTE(prop.GetValue(null, null));
        return dte != null;
      }
      catch { return false; }
    }

    /// <summary>
    /// Any exception from the lookup yields null, which AddMenu and the grid setup treat as a
    /// missing bar.
    /// </summary>
    private CommandBar GetBar(CommandBars bars, string menuName)
    {
      try { return bars[menuName]; }
      catch { return null; }
    }

    /// <summary>
    /// Registers a named command for this add-in and places its control at pos in the popup; the
    /// command's name later reaches QueryStatus and Exec. Needs addIn, dte and gridMenus to be set.
    /// </summary>
    private CommandBarButton AddGridMenu(CommandBarPopup prn, string caption, string cmdName, int pos)
    {
      var commands = dte.Commands;
      object[] contextGuids = null;
      var cmd = commands.AddNamedCommand(addIn, cmdName, caption, "", true, -1, ref contextGuids,
        (int)(vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled));

      var btn = (CommandBarButton)cmd.AddControl(prn.CommandBar, pos);
      gridMenus.Add(btn);
      return btn;
    }

    /// <summary>
    /// Builds everything once; later calls return true at once while menus is non-null. Popups must
    /// exist before Options and About are appended to each. menuOffs becomes 2 only afterwards, so
    /// both items are appended at the end rather than offset from it.
    /// </summary>
    private bool AddMenus()
    {
      try
      {
        if (menus != null) return true;
        if (!GetApp())
          return false;
        var bars = (CommandBars)dte.CommandBars;

        toolbar = GetBar(bars, "SQL Assistant");
        if (toolbar == null)
        {
          // The toolbar is created only if no bar of that name exists yet.
          toolbar = bars.Add("SQL Assistant", MsoBarPosition.msoBarTop, Type.Missing, Type.Missing);
          toolbar.Visible = true;
        }

        // Delete those which may stay after crash
        if (gridMenu == null)
        {
          if (gridMenus != null)
          {
            foreach (CommandBarButton mnu in gridMenus) mnu.Delete();
            gridMenus.Clear();
          }
          gridMenus = new ArrayList();
          foreach (Command cmd in dte.Commands)
            if (cmd.Name.StartsWith("SytaFen.CSmsAddin")) cmd.Delete();
          var gridBar = GetBar(bars, "SQL Results Grid Tab Context");
          if (addIn != null && gridBar != null)
          {
            // The popup goes first in the grid tab's context bar, and the control now at position
            // 2 starts a group after it.
            gridMenu = (CommandBarPopup)gridBar.Controls.Add(MsoControlType.msoControlPopup, 1, "", 1, true);
            gridMenu.Caption = "SQL Assistant";
            try
            {
              gridBar.Controls[2].BeginGroup = true;
              AddGridMenu(gridMenu, "Find Value...", "GridFind", 1);
              AddGridMenu(gridMenu, "Columns...", "GridColumns", 2);
              AddGridMenu(gridMenu, "Open in Excel", "GridOpenExcel", 3).BeginGroup = true;
              AddGridMenu(gridMenu, "Pivot/Analyze Data...", "GridDataPivot", 4);
              AddGridMenu(gridMenu, "Copy as SQL INSERT Commands...", "GridScriptData", 5);
              AddGridMenu(gridMenu, "Copy Contents to New Grid", "GridCopyAll", 6).BeginGroup = true;
              AddGridMenu(gridMenu, "Copy Selection to New Grid", "GridCopyRows", 7);
            }
            catch {}
          }
        }

        // Main menu
        AddMenu(GetBar(bars, "MenuBar"), "SQL Assistant", 0, 0, 5, false);

        // Context menus
        AddMenu(GetBar(bars, "SQL Files Editor Context"), "SQL Assistant", 0, 0, 1, true); // SQL Editor
        AddMenu(GetBar(bars, "Code Window"), "SQL Assistant", 0, 0, 1, true); // SQL Script Editor
        AddMenu(GetBar(bars, "Query SQL Pane"), "SQL Assistant", 0, 0, 1, true); // Query Editor
        AddMenu(GetBar(bars, "Sql Editor Context Menu"), "SQL Assistant", 0, 0, 1, true);

        // isSepar is set before each call because AddMenuItem copies it into BeginGroup, so
        // Options opens a group and About follows it directly.
        if (addIn != null)
        { // Real SSMS menus
          foreach (CommandBarPopup menu in menus)
          {
            // Options... menu item
            isSepar = true;
            AddMenuItem(menu, "Options...", 101, 0, IntPtr.Zero);

            // About... menu item
            isSepar = false;
            AddMenuItem(menu, "About...", 102, 0, IntPtr.Zero);
          }
          menuOffs = 2;
        }

        // False when no bar accepted a popup; menus then stays null and the next call tries again.
        return menus != null;
      }
      catch (Exception ex)
      {
        LogError(ex, "AddMenus", "");
        return false;
      }
    }

    /// <summary>
    /// Removes the toolbar and the id-0 popups and empties the lists. menus stays non-null, so
    /// AddMenus afterwards treats the menus as built.
    /// </summary>
    public void Clear()
    {
      if (menus != null)
      {
        try
        {
          toolbar.Delete();
          foreach (CommandBarPopup menu in menus)
          { // Main goes with toolbar
            if (GetID(menu) == 0)
              menu.Delete(false);
          }
          btns.Clear();
          menus.Clear();
        }
        catch { }
      }
    }

    #region IDTCommandTarget Members

    /// <summary>
    /// Grid commands are offered only while SSMS_IDE reports a focused grid; the status is written
    /// only when no text is requested.
    /// </summary>
    public void QueryStatus(string CmdName, vsCommandStatusTextWanted NeededText, ref vsCommandStatus StatusOption, ref object CommandText)
    {
      if (NeededText == vsCommandStatusTextWanted.vsCommandStatusTextWantedNone)
        StatusOption = SSMS_IDE.FocusedGrid != null ? vsCommandStatus.vsCommandStatusEnabled | vsCommandStatus.vsCommandStatusSupported : vsCommandStatus.vsCommandStatusUnsupported;
    }

    /// <summary>
    /// Only the default execution option acts; the full command name goes to
    /// SSMS_IDE.ExecuteGridCommand.
    /// </summary>
    public void Exec(string CmdName, vsCommandExecOption ExecuteOption, ref object VariantIn, ref object VariantOut, ref bool Handled)
    {
      if (ExecuteOption == vsCommandExecOption.vsCommandExecOptionDoDefault)
      {
        SSMS_IDE.ExecuteGridCommand(CmdName);
      }        
    }
    #endregion
  }

  //------------------------------------------------------------------------------------

  // Helper components
  public class ImageConverter : System.Windows.Forms.AxHost
  {
    /// <summary>
    /// AxHost is the base only to reach its protected static picture conversion; a null CLSID is
    /// passed to it.
    /// </summary>
    public ImageConverter() : base(null) { }

    /// <summary>
    /// Converts an image to an OLE picture; on failure it returns null, and the button's Picture is
    /// set to null.
    /// </summary>
    public static stdole.StdPicture ImageToIPicture(Image image)
    {
      try
      {
        return (stdole.StdPicture)GetIPictureDispFromPicture(image);
      }
      catch { return null; }
    }

    /// <summary>
    /// Builds the mask used outside Tag mode: a 24-bit copy in which every pixel differing from the
    /// top-right corner colour turns black, while background pixels keep their colour. The caller
    /// disposes the result; returns null on failure.
    /// </summary>
    public static Bitmap CreateMask(Bitmap bmp)
    {
      try
      {
        var clone = bmp.Clone(new Rectangle(0,0,bmp.Width,bmp.Height), System.Drawing.Imaging.PixelFormat.Format24bppRgb);
        // Will clear transparent background
        var bkColor = clone.GetPixel(clone.Width - 1, 0);
        for (int x = 0; x < clone.Width; x++)
        {
          for (int y = 0; y < clone.Height; y++)
          {
            if (clone.GetPixel(x, y) != bkColor)
            {
              clone.SetPixel(x, y, Color.Black);
            }
          }
        }
        return clone;
      }
      catch { return null; }
    }
  }
}
