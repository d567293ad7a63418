/*
 * Declares a dual COM interface, fixed by its GUID, through which callers pass menu and toolbar
 * item text, ids, states and bitmap handles, window handles, and requests to clear or refresh.
 */
namespace SytaFen.Eltavan
{
    using System;
    using System.Runtime.InteropServices;

    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("9A73326A-05BB-4803-B4D9-D05CB5170D75")]
    public interface IBars
    {
        void SetMenuItem(string itemName, int menuId, int itemPos, int itemId, int itemState, int addSubMenuId, IntPtr hBmp);

        void SetMenuWnd(IntPtr wnd);

        void Clear();

        void UpdateMenus(IntPtr wnd, bool isTop, bool isCtx, bool isToolbar);

        void SetToolbarItem(string itemName, int itemId, int itemState, IntPtr hBmp);
    }
}
