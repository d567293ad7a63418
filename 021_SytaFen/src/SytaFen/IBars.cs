using System;
using System.Runtime.InteropServices;

namespace SytaFen
{
    /// <summary>
    /// Dual interface, so the GUID must stay fixed and members keep their order for early-bound
    /// clients.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("9A73326A-05BB-4803-B4D9-D05CB5170D75")]
    public interface IBars
    {
        /// <summary>
        /// Parameters are recorded per call and only take effect when UpdateMenus runs.
        /// </summary>
        void SetMenuItem( //set menu item parameters
            string itemName, //item name
            int menuId, //drop-down menu ID
            int itemPos, //item position
            int itemId, //item ID
            int itemState, //item state
            int addSubMenuId, //sub-menu dropdown ID
            int hBmp //item image handle
            );
        
        void SetMenuWnd( //set handle of top menu window
            int wnd
            );
    
        void Clear(); //clear leftover parameters

        /// <summary>
        /// isTop and isCtx are byte flags; any nonzero value requests that menu.
        /// </summary>
        void UpdateMenus( //create menu according to parameters set
            int wnd, //main window handle
            byte isTop, //top menu needed?
            byte isCtx //context menu needed?
            );
    }
}
