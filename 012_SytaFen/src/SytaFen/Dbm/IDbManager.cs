using System;
using System.Runtime.InteropServices;

namespace SytaFen.Dbm
{
  /// <summary>
  /// Connection types passed as dbType, numbered as SytaFen.DbType of the plug-in SDK.
  /// </summary>
  public static class ConnTypes
  {
      public const int ORACLE = 0, SQLSERVER = 1, MYSQL = 2, DB2 = 3, SYBASE_ASE = 4, SYBASE_ASA = 5, ACCESS = 6,
                       POSTGRESQL = 7, REDSHIFT = 8, SQLITE = 9, NETEZZA = 10, TERADATA = 11, GREENPLUM = 12, MARIADB = 13;
  }

  /// <summary>
  /// Results of SetConn and Execute as DbManager returns them; the DBM_OPTION bits are OR-ed into
  /// the SetConn result for debugging only.
  /// </summary>
  public static class DBM_DBTYPE { public const int SQL_SERVER = ConnTypes.SQLSERVER; }
  public enum DBM_RESULT { CONN_INTERCEPTED = 1 }
  public enum DBM_WARNINGS { RESULT_BROKEN = 2 }
  public enum DBM_OPTION { NO_CONNECTION = 0, SET_CONN_CB = 2, CALL_CONNECT = 4, CALL_CONNECT_2 = 8, USE_QECONN = 16 }

  /// <summary>
  /// descType values of DescPrepare that parse on the editor's own connection. The native core's
  /// numbers are not known here: these are two that DescPrepare gives no other meaning.
  /// </summary>
  public enum CMP_PHASE { PARSE_FULL = 5, PARSE_ERRS_ONLY = 6 }

  /// <summary>
  /// Fixed numeric codes, presumably shared with native code through the int rawSt parameters, so
  /// existing values must not be renumbered.
  /// </summary>
  public enum RawStrorage
  {
      rsCHAR = 0,
      rsWCHAR = 1,
      rsBINARY = 2,
      rsTEXTBINARY = 3,

      rsINT8 = 4,
      rsUINT8 = 5,
      rsINT16 = 6,
      rsUINT16 = 7,
      rsINT32 = 8,
      rsUINT32 = 9,
      rsINT64 = 10,
      rsUINT64 = 11,

      rsFLOAT = 12,
      rsDOUBLE = 13,

      rsBIT = 14,
      rsBITSTR = 15,

      rsBOOL = 16,
      rsDATE = 17,
      rsTIME = 18,
      rsDATETIME = 19,
      rsDATETIMETZ = 20,

      rsINTERVAL = 21,
      rsINTERVALSTR = 22,
      rsINTERVALYM = 23,
      rsINTERVALDS = 24,

      rsGUID = 25,

      rsDECIMALSTR = 26,
  };

  //----------------------
  // ComImport: the implementer is always the native core, and on Mono a native object casts
  // only to a ComImport interface.
  [ComImport, InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown),
  Guid("D32B363E-290A-460A-93E9-105813A1A738")]
  public interface IDbManagerFetch {
    /// <summary>
    /// Slot order defines the COM vtable; reordering or inserting members breaks native callers.
    /// </summary>
    int GetColumnType(int colIdx);
    IntPtr AllocBuf(int size);
  };

  //-------------------------
  [InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual),
  Guid("9A73326A-661A-4803-B4D9-D05CB5170D75")]
  public interface IDbManager
  {
    /// <summary>
    /// Dual interface: members must keep this order, and the Guid must change with any signature
    /// change.
    /// </summary>
    byte    SetConn     (int wnd, IntPtr pconn, byte noConnect);
    string  GetConnClasses (string asmName);

    byte    Connect     (string connStr, int dbType,
                         string asmName, string asmClass,
                         bool showErr);
    void    Disconnect  ();
    
    void    FreeReader  (int isPrepare);

    bool    Prepare (string stmText, int timeOut);
    void    Bind    (string bindName, int bindType,
                     IntPtr buf, int buflen, int colSize);
 
    /// <summary>
    /// Buffers are caller-owned native memory; rawSt takes a RawStrorage value.
    /// </summary>
    void    Define(IntPtr buf, int bufSize, int rowSize, int rawSt);
    byte    Execute();
    int     Fetch(int cnt);
    void    FetchRow(IntPtr fo);

    bool    DescPrepare(string stmText, int descType);
    void    DescFetch(int colId, 
                      ref string colName, ref string dataType, 
                      ref string dataSource, ref int rawId, ref int colSize, ref
                      bool isNull, ref int presicion, ref int scale);

    int     GetFieldCount(int resSetNum);
    
    int     SynCheck(string stmText);
    void    SetCommTimeout(int commTimeout);

    string  ServerVersion();
    int     RecordAffected();
    string  GetConnStr();

    IDbManager Clone();
    
    bool    GetExecMessage(ref string msg, ref int line, ref int isWarn,
                        ref string details, ref int code);

    int      ExecuteNonQuery();

    bool    StartBulkInsert(string stmt);
    void    SetCodePage(int codePage);
  };
}
