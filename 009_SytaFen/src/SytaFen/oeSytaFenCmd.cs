using System;
using System.Runtime.InteropServices;

namespace SytaFen
{
    /// <summary>
    /// otOther is last, for nodes that match no other kind.
    /// </summary>
    public enum DbObjectType
    {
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
        /// <summary>
        /// Three separate function folder kinds exist, numbered as listed.
        /// </summary>
        otFuncFolder1,
        otFuncFolder2,
        otFuncFolder3,
        otDDLTrigger,           
        otOther

    }
    /// <summary>
    /// This fixed GUID identifies the interface to COM clients, so changing it breaks their
    /// binding.
    /// </summary>
    [Guid("DD09DE39-81DE-4718-85B8-BF6DB4A9486B")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IOECommand
    {
        /// <returns> DB connection name </returns>
        String GetConnection();

        /// <returns> Name of an object with a corresponding level; level=0 gives the database name </returns> 
        String GetObjName(int level);

        /// <returns> Constant from the commands list ini which name corresponds to the item </returns> 
        int GetCommand();


        /// <summary>
        /// Envelope for SytaFen ShowText method.
        /// </summary>
        void ShowText(String text, bool exec);

        /// <summary>
        /// Envelope for SytaFen ShowFile method.
        /// </summary>
        void ShowFile(String filename);
    }
}
