/*
 * Declares the kinds of database object and a command interface that COM clients can call.
 */
using System;
using System.Runtime.InteropServices;


namespace SytaFen
{
    public enum DbObjectType
    {
        /// <summary>
        /// Values count up from zero in declaration order, so reordering members changes their
        /// numbers.
        /// </summary>
        otTable,
        otView,
        otProc,
        otFunc,
        otColumn,
        otParam,
        otDatabase,
        otTblFolder,
        otViewsFolder,
        otProcsFolder,
        otFuncFolder1,
        otFuncFolder2,
        otFuncFolder3,
        otDDLTrigger,
        otOther
    }

    /// <summary>
    /// The fixed GUID keeps the COM identity stable, and dual allows both vtable and IDispatch
    /// calls.
    /// </summary>
    [Guid("DD09DE39-81DE-4718-85B8-BF6DB4A9486B"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IOECommand
    {
        string GetConnection();       
        string GetObjName(int level);
        int GetCommand();
        void ShowText(string text, bool exec);
        void ShowFile(string filename);
    }
}
