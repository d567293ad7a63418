/*
 * Builds and keeps up the add-in's command-bar UI in the IDE: a toolbar, popups on the menu bar
 * and several code-window context menus, and a popup on the results-grid context menu.
 * SetMenuItem, SetToolbarItem, SetMenuWnd and UpdateMenus call AddMenus first or need it to have
 * run; it builds the popups once and keeps them in the static menus list. Controls are matched by
 * a numeric ID kept as text in their Tag. The fields prevPos and isSepar carry state from one call
 * to the next, so callers are expected to send items in menu order and a zero item ID before a
 * group. OpenCurrentGridInExcel copies the focused grid into a new Excel sheet.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.CommandBars;
using SA_DLL = SytaFen.Utils.SA_DLL;

namespace SytaFen
{
	[ClassInterface(ClassInterfaceType.None), Guid("754CF073-05B3-4E97-880D-1D88D8D524BE")]
	public partial class CSmsAddin10 : IBars, IFileOperations
	{
		/// <summary>
		/// Every popup created by AddMenu, shared by all instances; while null, AddMenus has not
		/// yet built the menus.
		/// </summary>
		static ArrayList menus = null;
		IntPtr menuWnd;
		/// <summary>
		/// Set to 2 once Options and About are appended, so SetMenuItem can place new submenus of
		/// the top popups above those two items.
		/// </summary>
		int menuOffs;
		/// <summary>
		/// Set when a zero item ID arrives; the next control created gets BeginGroup, which draws a
		/// separator above it.
		/// </summary>
		bool isSepar;
		stdole.StdPicture checkImg;
		CommandBar toolbar;
		CommandBarPopup gridMenu;
		/// <summary>
		/// One-based index of the control matched last; lookups try it and the one after it before
		/// scanning the whole bar.
		/// </summary>
		int prevPos;
		/// <summary>
		/// Last isCtx from UpdateMenus, reused by SetMenuWnd to decide whether the context-menu
		/// popups are shown.
		/// </summary>
		bool hasCtx;
		_CommandBarButtonEvents_ClickEventHandler btnClick;
		
		~CSmsAddin10()
		{
			Utils.WIN.SADebugLog("~CSmsAddin10()");
		}
		
		public class ImageConverter : AxHost
		{
			public ImageConverter() : base(null) { }
			/// <summary>
			/// GetIPictureDispFromPicture is a protected AxHost member, reachable only from a
			/// subclass; any conversion failure yields null.
			/// </summary>
			public static stdole.StdPicture ImageToIPicture(Image image)
			{
				try {
					return (stdole.StdPicture)GetIPictureDispFromPicture(image);
				}
				catch {
					return null;
				}
			}
		}
		
		void LogError(Exception e, string ctx, string msg)
		{
			SA_DLL.LogError(e, ctx, msg);
		}
		
		// CommandBarControl.Tag used to distinguish custom popup menus
		static int GetID(CommandBarControl ctl)
		{
			if (ctl.Tag == "") {
				return 0;
			}
			return int.Parse(ctl.Tag);
		}
		
		static void SetID(CommandBarControl ctl, int id)
		{
			ctl.Tag = id.ToString();
		}
		
		/// <summary>
		/// When menuId is 0 no lookup is done and a new popup is always inserted; AddMenus avoids
		/// duplicates by returning early once menus exists.
		/// </summary>
		void AddMenu(CommandBar menuTop, string menuName, int menuId, int menuState, int menuPos, bool addSepar)
		{
			try {
				if (menuTop == null) {
					return;
				}
				int cnt = menuTop.Controls.Count;
				if (cnt == 0) {
					return;
				}
				CommandBarPopup ctl = null;
				if (menuId != 0) {
					// Example: prevPos 3, control 3 has another ID and cnt is 5, so control 4 is
					// tried; if that misses too, the full scan below resets prevPos.
					if (prevPos > 0 && prevPos <= cnt) {
						if (GetID(menuTop.Controls[prevPos]) == menuId) {
							ctl = (CommandBarPopup)menuTop.Controls[prevPos];
						}
						else if (prevPos < cnt) {
							++prevPos;
							if (GetID(menuTop.Controls[prevPos]) == menuId) {
								ctl = (CommandBarPopup)menuTop.Controls[prevPos];
							}
						}
					}
					if (ctl == null) {
						prevPos = 0;
						foreach (CommandBarControl c in menuTop.Controls) {
							if (GetID(c) == menuId) {
								ctl = (CommandBarPopup)c;
								prevPos = c.Index;
								break;
							}
						}
					}
				}
				if (ctl == null) {
					ctl = (CommandBarPopup)menuTop.Controls.Add(MsoControlType.msoControlPopup, 1, "", menuPos, true);
					SetID(ctl, menuId);
					ctl.BeginGroup = isSepar;
					if (addSepar) {
						// The popup was inserted at menuPos in a non-empty bar, so menuPos+1 is
						// the control it pushed down, which now starts a new group.
						menuTop.Controls[menuPos + 1].BeginGroup = true;
					}
					if (menus == null) {
						menus = new ArrayList();
					}
					menus.Add(ctl);
				}
				ctl.Caption = menuName;
				// Either of the two low state bits disables the popup: state 2 disables it, state
				// 4 leaves it enabled.
				ctl.Enabled = ((menuState & 3) == 0);
			}
			catch {
			}
		}
		
		/// <summary>
		/// Finds the button by ID in the same way as AddMenu, or appends a new one. An existing
		/// button keeps its caption and icon, except IDs 60899 and 60900, whose icon is redrawn
		/// from hBmp.
		/// </summary>
		void AddButtonItem(CommandBar menu, string itemName, int itemId, int itemState, IntPtr hBmp)
		{
			try {
				if (menu == null) {
					return;
				}
				int cnt = menu.Controls.Count;
				CommandBarButton btn = null;
				if (prevPos > 0 && prevPos <= cnt) {
					if (GetID(menu.Controls[prevPos]) == itemId) {
				  		btn = (CommandBarButton)menu.Controls[prevPos];
					}
					else if (prevPos < cnt) {
						++prevPos;
						if (GetID(menu.Controls[prevPos]) == itemId) {
				  			btn = (CommandBarButton)menu.Controls[prevPos];
						}
					}
				}
				if (btn == null) {
					prevPos = 0;
					foreach (CommandBarControl c in menu.Controls) {
						if (GetID(c) == itemId) {
							btn = (CommandBarButton)c;
							prevPos = c.Index;
							break;
						}
					}
				}
				if (btn == null) {
					++cnt;
					btn = (CommandBarButton)menu.Controls.Add(MsoControlType.msoControlButton, 1, "", cnt, true);
					btn.Caption = itemName;
					btn.Style = MsoButtonStyle.msoButtonIcon;
					if (hBmp != IntPtr.Zero) {
						SetMenuIcon(btn, Image.FromHbitmap(hBmp));
					}
					SetID(btn, itemId);
					btn.BeginGroup = isSepar;
					btn.Click += btnClick;
				}
				else if (hBmp != IntPtr.Zero) {
					if (itemId == 60899 || itemId == 60900) {
						SetMenuIcon(btn, Image.FromHbitmap(hBmp));
					}
				}
			}
			catch {
			}
		}
		
		/// <summary>
		/// Converts the bitmap to 24 bits per pixel and repaints every pixel matching the top-right
		/// corner as RGB(0,254,0); for a 16x16 icon with a white corner, every white pixel changes.
		/// Both bitmaps are disposed, including the one passed in.
		/// </summary>
		static void SetMenuIcon(CommandBarButton btn, Bitmap bmp)
		{
			try {
				Bitmap source = bmp.Clone(new Rectangle(0, 0, bmp.Width, bmp.Height), System.Drawing.Imaging.PixelFormat.Format24bppRgb);
        		Color top = source.GetPixel(source.Width - 1, 0);
				for (int x = 0; x < source.Width; ++x) {
            		for (int y = 0; y < source.Height; ++y) {
                		if (source.GetPixel(x, y) == top) {
                			source.SetPixel(x, y, Color.FromArgb(0, 254, 0));
                		}
            		}
        		}
				btn.Picture = ImageConverter.ImageToIPicture(source);
				// The picture holds its own copy of the bitmap.
				source.Dispose();
				bmp.Dispose();
			}
			catch {
			}
		}
		
		/// <summary>
		/// IDs 101 and 102 open preferences page 0 or 1. Every other ID is posted as the message's
		/// wParam to the window set by SetMenuWnd.
		/// </summary>
		void MenuItemClick(CommandBarButton item, ref bool cancelDefault)
        {
        	try {
				int id = GetID(item);
				if (id == 101 || id == 102) {
		        	SA_DLL.PrefsShow((byte)(id - 101));
					return;
				}
				Utils.WIN.PostMessage(menuWnd, 273, (UIntPtr)(ulong)id, IntPtr.Zero);
				// Example: ID 60932 gives 38. For 38, 67 and 68, every registered popup whose ID
				// matches the item's grandparent loses its controls with IDs above 65535.
				int valCmd = id - 60894;
				if (valCmd == 38 || (valCmd >= 67 && valCmd <= 68)) {
					int j = GetID((CommandBarControl)item.Parent.Parent);
					foreach (CommandBarPopup i in menus) {
						if (GetID(i) == j) {
							// Walked from the end, so a deletion shifts no control still to be read.
							for (int k = i.Controls.Count; k >= 1; k--) {
								if (GetID(i.Controls[k]) > 65535) {
									i.Controls[k].Delete(false);
								}
							}
						}
					}
				}
			}
			catch {
			}
        }
		
		/// <summary>
		/// With fromBack the bars are searched from the last one down, so the highest-indexed bar
		/// of that name wins. Any exception, including a missing name, yields null.
		/// </summary>
		CommandBar GetBar(string menuName, bool fromBack = false)
		{
			try {
				CommandBars bars = (CommandBars)SSMS_IDE.dte.CommandBars;
				if (!fromBack) {
					return bars[menuName];
				}
				for (int i = bars.Count; i >= 1; i--) {
					if (bars[i].Name == menuName) {
							return bars[i];
					}
				}
			}
			catch {
			}
			return null;
		}
		
		/// <summary>
		/// Runs its body only once, while menus is null. It creates the toolbar if absent, the grid
		/// popup and five top-level popups with ID 0, and gives each popup Options and About.
		/// </summary>
		bool AddMenus()
		{
			try {
				if (menus != null) {
					return true;
				}
				toolbar = GetBar("SQL Assistant");
				if (toolbar == null) {
					toolbar = ((_CommandBars)SSMS_IDE.dte.CommandBars).Add("SQL Assistant", MsoBarPosition.msoBarTop, Type.Missing, Type.Missing);
					toolbar.Visible = true;
				}
				if (gridMenu == null) {
					CommandBar cm = GetBar("SQL Results Grid Tab Context");
					if (cm != null) {
						gridMenu = (CommandBarPopup)cm.Controls.Add(MsoControlType.msoControlPopup, 1, "", 1, true);
						gridMenu.Caption = "SQL Assistant";
						// The popup went in at position 1, so control 2 is the former first item,
						// now set off by a separator.
						cm.Controls[2].BeginGroup = true;
						AddGridMenu(gridMenu, "Find Value...", "GridFind", 1);
						AddGridMenu(gridMenu, "Find Column...", "GridColumns", 2);
						AddGridMenu(gridMenu, "Open in Excel", "GridOpenExcel", 3).BeginGroup = true;
						AddGridMenu(gridMenu, "Pivot/Analyze Data...", "GridDataPivot", 4);
						AddGridMenu(gridMenu, "Copy as SQL INSERT Commands...", "GridScriptData", 5);
						AddGridMenu(gridMenu, "Copy Contents to New Grid", "GridCopyAll", 6).BeginGroup = true;
						AddGridMenu(gridMenu, "Copy Selection to New Grid", "GridCopyRows", 7);
					}
				}
				AddMenu(GetBar("MenuBar"), "SQL Assistant", 0, 0, 5, false); // top menubar
				AddMenu(GetBar("SQL Files Editor Context"), "SQL Assistant", 0, 0, 1, true); // ctx menu in code
				AddMenu(GetBar("Code Window"), "SQL Assistant", 0, 0, 1, true); // ctx menu in code
				AddMenu(GetBar("Query SQL Pane"), "SQL Assistant", 0, 0, 1, true); // ctx menu in query
				AddMenu(GetBar("Sql Editor Context Menu", true), "SQL Assistant", 0, 0, 1, true);
				foreach (CommandBarPopup i in menus) {
					isSepar = true;
					AddMenuItem(i, "Options...", 101, 0, IntPtr.Zero);
					isSepar = false;
					AddMenuItem(i, "About...", 102, 0, IntPtr.Zero);
				}
				menuOffs = 2;
				return (menus != null);
			}
			catch (Exception e) {
				LogError(e, "AddMenus", "");
				return false;
			}
		}
		
		/// <summary>
		/// Grid items are told apart by their string Tag; any tag other than the two handled here
		/// goes to ExecuteGridCommand.
		/// </summary>
		void GridMenuClick(CommandBarButton Ctrl, ref bool CancelDefault)
		{
			if (Ctrl.Tag == "GridOpenExcel") {
				OpenCurrentGridInExcel();
			} else if (Ctrl.Tag == "GridColumns" && SytaFenantPackage.Instance != null) {
				SytaFenantPackage.Instance.ShowGridColumnsPane();
			}
			else {
				SSMS_IDE.ExecuteGridCommand(Ctrl.Tag);
			}
		}
		
		/// <summary>
		/// Every popup whose ID equals menuId is updated, so an item for menu 0 lands in all
		/// top-level copies. A nonzero addSubMenuId makes a nested popup instead of an item.
		/// </summary>
		public void SetMenuItem(string itemName, int menuId, int itemPos, int itemId, int itemState, int addSubMenuId, IntPtr hBmp)
		{
			try {
				if (!AddMenus()) {
					return;
				}
				if (itemId != 0) {
					int cnt = menus.Count;
					for (int i = 0; i < cnt; i++) {
						CommandBarPopup menu = (CommandBarPopup)menus[i];
						if (GetID(menu) == menuId) {
							if (addSubMenuId == 0) {
								AddMenuItem(menu, itemName, itemId, itemState, hBmp);
							}
							else {
								// Example: a top popup with 5 controls, the last two being Options
								// and About, gets the submenu at 5+1-2=4, just above Options;
								// nested popups append at the end.
								AddMenu(menu.CommandBar, itemName, addSubMenuId, itemState, menu.Controls.Count + 1 - (menuId == 0 ? menuOffs : 0), false);
							}
						}
					}
				}
				// A zero item ID marks a group break, carried to the next control added.
				isSepar = (itemId == 0);
			}
			catch {
			}
		}
		
		/// <summary>
		/// A zero window disables every control except Options and About; a nonzero window enables
		/// nothing here. Context copies are shown only when hasCtx is set and a window exists.
		/// </summary>
		public void SetMenuWnd(IntPtr wnd)
		{
			try {
				menuWnd = wnd;
				if (menus == null) {
					return;
				}
				if (wnd == IntPtr.Zero) {
					foreach (CommandBarPopup i in menus) {
						foreach (CommandBarControl j in i.Controls) {
							int id = GetID(j);
							j.Enabled = (id == 101 || id == 102);
						}
					}
				}
				foreach (CommandBarPopup i in menus) {
					if (GetID(i) == 0 && i.Parent.Type == MsoBarType.msoBarTypePopup) {
						i.Visible = hasCtx && wnd != IntPtr.Zero;
					}
				}
			}
			catch {
			}
		}
		
		/// <summary>
		/// Deletes the toolbar and hides the top-level popups, leaving the menus list as it is; the
		/// log line is written even if a step throws.
		/// </summary>
		public void Clear()
		{
			try {
				if (toolbar != null) {
					toolbar.Delete();
				}
				foreach (CommandBarPopup i in menus) {
					if (GetID(i) == 0) {
						i.Visible = false;
					}
				}
			}
			catch {
			}
			Utils.WIN.SADebugLog("After clear menu");
		}
		
		public void UpdateMenus(IntPtr wnd, bool isTop, bool isCtx, bool isToolbar)
		{
			try {
				if (!AddMenus()) {
					return;
				}
				hasCtx = isCtx;
				foreach (CommandBarPopup i in menus) {
					if (GetID(i) == 0) {
						// Menu-bar copies follow isTop, and context-menu copies follow isCtx.
						i.Visible = (isTop && i.Parent.Type == MsoBarType.msoBarTypeMenuBar) || (isCtx && i.Parent.Type == MsoBarType.msoBarTypePopup);
					}
				}
				toolbar.Visible = isToolbar;
			}
			catch {
			}
		}
		
		public void OpenFile(string filename)
		{
			SSMS_IDE.dte.ItemOperations.OpenFile(filename, "{00000000-0000-0000-0000-000000000000}");
		}
		
		/// <summary>
		/// A zero ID only marks a group break. Items without a bitmap are skipped and leave isSepar
		/// as it was.
		/// </summary>
		public void SetToolbarItem(string itemName, int itemId, int itemState, IntPtr hBmp)
		{
			if (itemId == 0) {
				isSepar = true;
				return;
			}
			if (toolbar != null && hBmp != IntPtr.Zero) {
				AddButtonItem(toolbar, itemName, itemId, itemState, hBmp);
				isSepar = false;
			}
		}
	
		/// <summary>
		/// Turns underscores into spaces and puts a space before each uppercase letter that follows
		/// a character with an uppercase form. Walking backward keeps earlier indices valid after
		/// Insert. Example: "CustomerID" becomes "Customer ID", and "order_dateTime" becomes "order
		/// date Time".
		/// </summary>
		string NameToTitle(string s)
		{
			string s2 = s.Replace('_', ' ');
			for (int i = s2.Length - 1; i >= 0; i--) {
				if (s2.Substring(i, 1) != s2.Substring(i, 1).ToLower() && i > 0 && s2.Substring(i - 1, 1) != s2.Substring(i - 1, 1).ToUpper()) {
					s2 = s2.Insert(i, " ");
				}
			}
			return s2;
		}

		/// <summary>
		/// Fills one object array, header row plus data, and writes it in a single Range.Value
		/// call. Date-typed columns are formatted as text first. The finally block makes Excel
		/// visible even if filling fails, and errors are logged.
		/// </summary>
		public void OpenCurrentGridInExcel()
		{
			GridAccessor grid = new GridAccessor(SSMS_IDE.FocusedGrid);
			Type objClassType = Type.GetTypeFromProgID("Excel.Application");
            Cursor.Current = Cursors.WaitCursor;
			try
			{
				dynamic excel = Activator.CreateInstance(objClassType);
				dynamic workbook = excel.WorkBooks.Add(-4167);
				dynamic sheet = workbook.Sheets.Add;
				try {
					int cols = grid.SchemaTable.Rows.Count;
					long rows = grid.RowCount;
					object[,] arr = new object[1 + grid.RowCount, cols];
					dynamic range, interior;
					for (int i = 0; i < grid.SchemaTable.Rows.Count; i++) {
						if (grid.ColumnType(i).Contains("date")) {
							sheet.Range[sheet.cells[2, i + 1], sheet.cells[rows + 1, i + 1]].Numberformat = "@"; // Dates as text to preserve time
						}
					}
					for (int j = 0; j < cols; j++) {
						arr[0, j] = NameToTitle(grid.ColumnName(j));
					}
					for (long i = 0; i < rows; i++) {
						for (int j = 0; j < cols; j++) {
							// Grid cells are read at column j+1, one past the schema index used
							// for names and types.
							arr[i + 1, j] = grid.GetCellDataAsString(i, j + 1);
						}
					}
					sheet.Range[sheet.Cells[1, 1], sheet.Cells[1 + grid.RowCount, cols]].Value = arr;
					range = sheet.Range[sheet.cells[1, 1], sheet.cells[1, cols]];
					range.Font.Bold = true;
					interior = range.Interior;
					interior.ColorIndex = 37;
					interior.Pattern = 1;
					sheet.Range[sheet.cells[1, 1], sheet.cells[rows + 1, cols]].AutoFormat();
					if (rows > 0) {
						range = sheet.Range[sheet.cells[1, 1], sheet.cells[rows + 1, cols]];
						for (int j = 7; j <= 12; j++) {
							dynamic border = range.Borders[j];
							border.LineStyle = 1;
							border.Weight = 2;
							border.ColorIndex = 15;
						}
						sheet.Range[sheet.rows[2], sheet.rows[2]].Select();
						sheet.Application.ActiveWindow.FreezePanes = true;
						sheet.Range[sheet.cells[2, 1], sheet.cells[2, 1]].AutoFilter();
						// The English formula is written to a scratch cell below the data, read
						// back in local form, then cleared; the conditional format shading
						// alternate rows gets that local text.
						range = sheet.Range[sheet.cells[rows + 2, 1], sheet.cells[rows + 2, 1]];
						range.Formula = "=MOD(ROW(),2)=0";
						object localFormula = range.FormulaLocal();
						range.ClearContents();
						sheet.Range[sheet.cells[2, 1], sheet.cells[rows + 1, cols]].Select();
						interior = sheet.Application.Selection.FormatConditions.Add(2, null, localFormula, null).Interior;
						interior.ColorIndex = 34;
						interior.Pattern = 1;
						sheet.Range[sheet.cells[2, 1], sheet.cells[2, 1]].Select();
					}
				}
				finally {
					excel.Visible = true;
				}
			}
			catch (Exception e) {
				SA_DLL.LogErrorW(e.Message, 1);
			}
			Cursor.Current = Cursors.Default;
		}
	}
}
