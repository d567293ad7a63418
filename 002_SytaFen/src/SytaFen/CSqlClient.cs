/*
 * Supplies DbManager with the live connection of a SQL editor window in the host and runs checks
 * on a copy of it. SetConn maps a window handle to the editor control with IsEdit and reads its
 * connection by reflection, or else through the native callback in SetConnAux. It connects that
 * connection when allowed and unwraps wrapper connection types. Execute retries once on a broken
 * connection; DescPrepare and SynCheck first swap conn for an opened clone and leave the original
 * in connClone.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using SytaFen.Dbm;
using SytaFen.Utils;

namespace SytaFen
{
  [Guid("754CF073-05B2-4e97-880D-1D88D8D514BE")]
  [ClassInterface(ClassInterfaceType.None)]
  public class CSqlClient : DbManager
  {
    /// <summary>
    /// Window handle, editor control and the editor's own handle from the last successful IsEdit;
    /// all three must still agree for the cached path.
    /// </summary>
    private int curWnd;
    private int curEditWnd;
    /// <summary>
    /// Callback offset found by SetConnAux; 0 means not yet found, which triggers the ranged
    /// search.
    /// </summary>
    private int connOffs;
    private Control curEdit;

    /// <summary>
    /// Reflection members passed by ref to the REF helpers so each lookup is reused across calls.
    /// </summary>
    private System.Reflection.FieldInfo _connection;
    private System.Reflection.MethodInfo _Connect;
    private System.Reflection.MethodInfo _GetConnection;
    private System.Reflection.PropertyInfo _OpenConnectionInfo;

    public CSqlClient()
    {
      _dbType = DBM_DBTYPE.SQL_SERVER;
    }

    /// <summary>
    /// Returns whether wnd belongs to a SQL script editor. The cached control is reused while wnd
    /// and its handle are unchanged. Otherwise parents are walked from the control owning wnd until
    /// a type name ending in .SqlScriptEditorControl is found, and that control is cached.
    /// </summary>
    private bool IsEdit(int wnd)
    {
      try
      {
        if (curWnd == wnd && curEdit != null && ((int)curEdit.Handle) == curEditWnd)
          return true;
      }
      catch { }

      try
      { 
        var wn = Control.FromChildHandle((IntPtr)wnd);
        while (wn != null)
        {
          if (wn.ToString().EndsWith(".SqlScriptEditorControl"))
          { // SQL-Editor
            curWnd = wnd;
            curEdit = wn;
            curEditWnd = (int)wn.Handle;
            return true;
          }
          wn = wn.Parent;
        }
      }
      catch {}

      return false;
    }

    /// <summary>
    /// Asks the native library for the editor's connection, passing a GCHandle to the editor
    /// control and a second handle that holds the first; the second handle's target is checked
    /// afterwards. Without a known offset it tries ranges of 100 starting at 1, 101, 201, 301 and
    /// 401 and keeps the first offset whose result is a SqlConnection. With a known offset it
    /// checks only that one. The callback is then reset with 0, 0 and both handles are freed.
    /// </summary>
    private IDbConnection SetConnAux()
    {
      IDbConnection c = null;
      try
      {
        var cnWnd = GCHandle.Alloc(curEdit);
        var refw = GCHandle.Alloc(cnWnd);

        if (connOffs == 0)
        {
          for (int ofs = 1; ofs < 500; ofs += 100)
          {
            connOffs = SA_DLL.SetConnCallback(
            (IntPtr)cnWnd, /* Window for SQLEdit control */
            (IntPtr)refw, /* GCHandle ref to pass to MyConnect */
            ofs, 100);
            if (connOffs != 0)
            {
              try
              {
                if (refw.Target.GetType().Name.EndsWith("SqlConnection"))
                {
                  c = (IDbConnection)refw.Target;
                  break;
                }
              }
              catch { }
            }
            // A range that produced no SqlConnection clears the offset before the next range; a
            // hit breaks out first and keeps it.
            connOffs = 0;
          }
        }
        else if (SA_DLL.SetConnCallback((IntPtr)cnWnd, (IntPtr)refw, connOffs, 1) == connOffs)
        {
          try
          {
            if (refw.Target.GetType().Name.EndsWith("SqlConnection"))
            {
              c = (IDbConnection)refw.Target;
            }
          }
          catch { }
        }
        SA_DLL.SetConnCallback((IntPtr)cnWnd, (IntPtr)refw, 0, 0);
        
        refw.Free();
        cnWnd.Free();
      }
      catch (Exception ex)
      {
        LogError(ex, "SetConnAux", "");
      }
      return c;
    }

    /// <summary>
    /// Sets conn for the editor behind wnd and returns DBM option and result bits. A non-editor
    /// window returns NO_CONNECTION. An open connection is used as is; a closed or broken one is
    /// connected through the editor's Connect only when noConnect is 0.
    /// </summary>
    public override byte SetConn(int wnd, IntPtr pconn, byte noConnect)
    {
      byte ret = 0;
      intercepted = false;
      try
      {

        if (!IsEdit(wnd)) return (byte)DBM_OPTION.NO_CONNECTION;

        // Get our wrapped IDbConnection
        try
        {
          conn = (IDbConnection)REF.GetField(curEdit, "m_connection", ref _connection);
        }
        catch { ret |= (byte)DBM_OPTION.SET_CONN_CB; // For debugging SetConnAux
          conn = SetConnAux();
        }

        var st = ConnectionState.Closed;
        if (conn != null) st = conn.State;

        switch (st)
        {
          case ConnectionState.Open:
            intercepted = true;
            break;

          case ConnectionState.Closed:
          case ConnectionState.Broken:
            if (noConnect == 0)
            {
              try
              {
                ret |= (byte)DBM_OPTION.CALL_CONNECT;
                REF.CallMethod(curEdit, "Connect", ref _Connect, null);
                conn = (IDbConnection)REF.GetField(curEdit, "m_connection", ref _connection);
              }
              catch { ret |= (byte)DBM_OPTION.CALL_CONNECT_2; // For debugging SetConnAux
                conn = SetConnAux();
              }
            }
            if (conn != null) intercepted = conn.State == ConnectionState.Open;
            break;

        }

        if (conn != null)
        { // Ctl.m_connection depends on selected database
          // Wrapper connections are replaced by the inner connection for the first entry of
          // OpenConnectionInfo, and intercepted then reflects that inner connection.
          if (conn.GetType().ToString().EndsWith(".QeSqlConnection") || conn.GetType().ToString().EndsWith(".MultiServerSqlConnection"))
          {
            System.Collections.IList lst = (System.Collections.IList)REF.GetProp(conn, "OpenConnectionInfo", ref _OpenConnectionInfo);
            REF.args1[0] = lst[0];
            conn = (IDbConnection)REF.CallMethod(conn, "GetConnection", ref _GetConnection, REF.args1);
            intercepted = conn != null && conn.State == ConnectionState.Open;
            ret |= (byte)DBM_OPTION.USE_QECONN; // For debugging IsEdit
          }
        }
      }
      catch (Exception ex)
      {
        LogError(ex, "SetConn", "");
      }
      if (intercepted) ret |= (byte)DBM_RESULT.CONN_INTERCEPTED;
      return ret;
    }

    /// <summary>
    /// ignoreBrokenConn is on only while the first attempt runs for a known editor. On
    /// RESULT_BROKEN the connection is fetched again for the same window, the reader is freed and
    /// the same command text runs once more. An exception gives 0.
    /// </summary>
    public override byte Execute()
    {
      byte ret;
      try
      {
        ignoreBrokenConn = curEdit != null;
        ret = base.Execute();
        ignoreBrokenConn = false;
        if (ret == (byte)DBM_WARNINGS.RESULT_BROKEN)
        { // Database of edit was broken, retry with current database
          var stm = comm.CommandText;
          SetConn(curWnd, IntPtr.Zero, 0);
          FreeReader(0);
          comm.Connection = conn;
          comm.CommandText = stm;
          ret = base.Execute();
        }
      }
      catch
      {
        ret = 0;
      }
      return ret;
    }

    /// <summary>
    /// Moves the editor's connection to connClone and opens a clone on the same database, so the
    /// following work runs on a separate session. conn must implement ICloneable.
    /// </summary>
    private void CloneConnection()
    {
      FreeReader(0);

      connClone = conn;
      conn = (IDbConnection)((ICloneable)conn).Clone();
      conn.Open();
      conn.ChangeDatabase(connClone.Database);
    }

    /// <summary>
    /// Full parses and error-only parses run on the current connection. Other phases run on the
    /// clone, with user errors routed to OnInfoMessage. If the statement switched the clone to
    /// another database, connClone is moved to that database too.
    /// </summary>
    public override bool DescPrepare(string stmText, int descType)
    {
      if (descType == (int)CMP_PHASE.PARSE_FULL || descType == (int)CMP_PHASE.PARSE_ERRS_ONLY)
        return base.DescPrepare(stmText, descType);
      try
      {
        CloneConnection();
        var oldDb = conn.Database;

        ((SqlConnection)conn).InfoMessage += OnInfoMessage;
        ((SqlConnection)conn).FireInfoMessageEventOnUserErrors = true;

        var ret = base.DescPrepare(stmText, descType);

        if (oldDb != conn.Database) connClone.ChangeDatabase(conn.Database);

        return ret;
      }
      catch (Exception ex)
      {
        ErrsToBuf(ex);
        return false;
      }
    }

    /// <summary>
    /// Syntax check on a clone; the reader is freed both when the check succeeds and when ErrsToBuf
    /// reports the exception.
    /// </summary>
    public override int SynCheck(string stmText)
    {
      int ret;
      try
      {
        CloneConnection();
        ret = base.SynCheck(stmText);
      }
      catch (Exception ex)
      {
        ret = ErrsToBuf(ex);
      }
      FreeReader(0);
      return ret;
    }
  }
}
