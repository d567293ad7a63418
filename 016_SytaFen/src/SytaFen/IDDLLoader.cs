/*
 * Dual COM interface for scripting SQL Server objects: call SetConnection first, then GetDDL, and
 * read LastError for diagnostics.
 */
using System;
using System.Runtime.InteropServices;

namespace SytaFen
{
    [Guid("658DFD6E-4294-40DF-967A-CDAC307A97A6")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IDDLLoader
    {
        int SetConnection(String srvName, String usrName, String usrPsw);
        String GetDDL(String databaseName, String schemaName, String objectType, String objectName);
        String LastError();
    }
}
