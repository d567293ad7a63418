/*
 * Declares two dual COM interfaces with fixed GUIDs, so callers can bind through either IDispatch
 * or the vtable. One carries menu setup and refresh calls, and the other carries SQL connection,
 * statement and fetch calls. Changing a GUID or the member order breaks the COM contract that
 * existing clients rely on.
 */
using System;
using System.Runtime.InteropServices;
using EnvDTE;
using System.Windows.Forms;



namespace LansaEltavan
{
    // Interface SmsAddin.
    [Guid("9A73326A-05B3-4803-B4D9-D05CB5170D75")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ISmsAddin
    {
        void SetMenuItem(int menuId, string itemName, int itemId, int itemState, int addSubMenuId);
        void SetMenuWnd(uint wnd);
        void Clear();
        void UpdateMenus(Byte isTop, Byte isCtx);
    }


    // Interface SqlClient.
    [Guid("9A73326A-661A-4803-B4D9-D05CB5170D75")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ISqlClient
    {
        byte SetConn(int wnd);
        byte Connect(String connStr);
        void Disconnect();
        void FreeReader();
        void Prepare(String stmText);
        void Bind(int bindVal);
        void Define(int colSize, int buf, int rowSize);
        /// <summary>
        /// Success comes back as a byte, not a bool, so it crosses COM as a single unsigned byte.
        /// </summary>
        byte Execute();
        int Fetch(int cnt);
        int DescPrepare(String stmText);
        byte DescFetch(int colId, int buf, int bufLen);
        int SynCheck(String stmText, int buf, int bufLen);
    }
}
