/*
 * Declares the dual COM interface through which native code drives the add-in's menus. It adds
 * items and submenus, sets the command target window, updates visibility, and clears the menus.
 * Addin implements it.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Extensibility;
using Microsoft.Office.Core;

namespace SytaFen.Mso
{
    #region Declaration of interfaces

    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("9A73326A-05BB-4803-B5D9-D05CB5170D75")]
    public interface IBars
    {
        void SetMenuItem(string itemName, int menuId, int itemPos, int itemId, int itemState, int addSubMenuId, IntPtr hBmp);
        void SetMenuWnd(IntPtr wnd);
        void Clear();
        void UpdateMenus(IntPtr wnd, bool isTop, bool isCtx, bool isToolbar);
        void SetToolbarItem(string itemName, int itemId, int itemState, IntPtr hBmp);
    }
    #endregion

}
