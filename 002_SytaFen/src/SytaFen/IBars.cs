/*
 * Dual COM interface for filling menus and toolbars item by item from a name, ids, a state value
 * and a bitmap handle, for clearing them, and for updating the menus attached to a window.
 */
using System;
using System.Runtime.InteropServices;

namespace SytaFen
{
	[Guid("9A73326A-05BB-4803-B5D9-D05CB5170D75")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IBars
	{
		void SetMenuItem(string itemName, int menuId, int itemPos, int itemId, int itemState, int addSubMenuId, IntPtr hBmp);
		void SetMenuWnd(IntPtr wnd);
		void Clear();
		void UpdateMenus(IntPtr wnd, bool isTop, bool isCtx, bool isToolbar);
		void SetToolbarItem(string itemName, int itemId, int itemState, IntPtr hBmp);
	}
}
