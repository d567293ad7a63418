/*
 * Ties the connection logic of the base Dbm.DbManager to editor windows that belong to another
 * application and are reached only through reflection. SetConn first uses IsEdit to confirm that
 * the window handle belongs to a recognised editor control, and caches that control and handle in
 * synEdit and curWnd. It then tries to borrow the host's own open connection from the editor's
 * parent. If that fails, it walks up the parent chain to a query window whose DefaultConnection
 * supplies a connection string, server and database, and reconnects or switches database as
 * needed. curSrv and curDbs remember what that last connection targeted, and Disconnect clears
 * them.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Reflection;
using SytaFen.Utils;

namespace SytaFen.Ase
{
    [Guid("754CF073-A5ED-4e97-880D-1D88D8D514BE")]
    [ClassInterface(ClassInterfaceType.None)]
    public class DbManager : Dbm.DbManager
    {
        /// <summary>
        /// Returns true when wnd is the cached editor (curWnd matches and ASE.Handle(synEdit) still
        /// gives wnd). Otherwise it returns true when the control behind wnd has one of three
        /// editor type names, and that control becomes the new synEdit and curWnd. An exception in
        /// either check counts as no match.
        /// </summary>
        private bool IsEdit(int wnd)
        {
            try
            {
                if (curWnd == wnd && (int)ASE.Handle(synEdit) == wnd) return true;
            }
            catch
            {
            }
            try
            {
                Control c = Control.FromHandle((IntPtr)wnd);
                if (c != null && (c.GetType().ToString() == "ActiproSoftware.SyntaxEditor.SyntaxEditor" || c.GetType().ToString() == "msSQLed.QueryEditor" || c.GetType().ToString() == "ApexSql.Edit.QueryEditor"))
                {
                    synEdit = c;
                    curWnd = wnd;
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }
        /// <summary>
        /// IsEdit is the only place that sets synEdit and curWnd, and it always sets them together;
        /// curSrv and curDbs record the server and database of the connection opened from a query
        /// window's DefaultConnection.
        /// </summary>
        Control synEdit;
        int curWnd;
        string curSrv;
        string curDbs;

        /// <summary>
        /// Member handles, one per reflected member, each passed by ref to the REF helpers together
        /// with the member name on every access.
        /// </summary>
        PropertyInfo _Connection;
        FieldInfo _foreConnection;
        MethodInfo _ChangeSchema;
        PropertyInfo _SelectedDatabase;
        PropertyInfo _DefaultConnection;
        PropertyInfo _Database;
        PropertyInfo _Server;
        PropertyInfo _ConnectionString;
        /// <summary>
        /// Returns 1 when a connection for the editor behind wnd is in place, else 0; intercepted
        /// becomes true only when the host's foreground connection is reused. Unrecognised windows
        /// return 0 at once, editors with neither host path fall through to base.SetConn, and any
        /// exception yields 0.
        /// </summary>
        public override byte SetConn(int wnd, IntPtr pconn, byte noConnect)
        {
            // Reset first so that every early return and every exception leaves intercepted false.
            intercepted = false;
            try
            {
                if (!IsEdit(wnd))
                {
                    return 0;
                }
                // First path: the editor's parent exposes a Connection object; if there is none,
                // or its connection is not open, control moves on to the parent walk below.
                object o = REF.GetProp(synEdit.Parent, "Connection", ref _Connection);
                if (o != null)
                {
                    // The foregroundConnection field is looked up once on that connection type and
                    // kept; if the type or field cannot be found, SetConn returns 0 without trying
                    // the parent walk.
                    if (_foreConnection == null)
                    {
                        Type t = REF.GetType("Quest.Toad.Db.Connection", synEdit.Parent);
                        if (t != null)
                        {
                            _foreConnection = t.GetField("foregroundConnection", REF.bfAll);
                        }
                        if (_foreConnection == null)
                        {
                            return 0;
                        }
                    }
                    // Stored in conn, so the host's connection replaces whatever conn held before,
                    // even when it then turns out not to be open.
                    conn = (IDbConnection)_foreConnection.GetValue(o);
                    if (conn != null && conn.State == ConnectionState.Open)
                    {
                        // The database selected on the grandparent control wins: when it differs
                        // from conn.Database, ChangeSchema on the Connection object is called with
                        // (conn, dbs) through REF.args2, while a null selection leaves the
                        // database unchanged.
                        string dbs = (string)REF.GetProp(synEdit.Parent.Parent, "SelectedDatabase", ref _SelectedDatabase);
                        if (dbs != null)
                        {
                            if (dbs != conn.Database)
                            {
                                REF.args2[0] = conn;
                                REF.args2[1] = dbs;
                                REF.CallMethod(o, "ChangeSchema", ref _ChangeSchema, REF.args2);
                            }
                        }
                        intercepted = true;
                        return 1;
                    }
                }
                // Second path: climb from the editor through its parents to the first control
                // whose ToString starts with one of the two query-window prefixes; if none
                // matches, the loop ends and the base class handles the window.
                for (Control p = synEdit; p != null; p = p.Parent)
                {
                    if (p.ToString().StartsWith("msSQLed.QueryWindow") || p.ToString().StartsWith("ApexSql.Edit.QueryEditor"))
                    {
                        object dc = REF.GetProp(p, "DefaultConnection", ref _DefaultConnection);
                        // A query window without a DefaultConnection gives 0 instead of falling
                        // back to the base class.
                        if (dc == null) return 0;
                        string dbs = (string)REF.GetProp(dc, "Database", ref _Database);
                        string srv = (string)REF.GetProp(dc, "Server", ref _Server);
                        // Reconnects when nothing is connected, the connection is closed, or the
                        // server differs from curSrv; because || stops early, conn.State is read
                        // only while connected is true. Example: curSrv is A and the window now
                        // uses server B, so Disconnect runs, then Connect with dbType 1 and the
                        // window's connection string.
                        if (!connected || conn.State != ConnectionState.Open || srv != this.curSrv)
                        {
                            Disconnect();
                            string sConn = (string)REF.GetProp(dc, "ConnectionString", ref _ConnectionString);
                            if (Connect(sConn, 1, "", "", false) == 1)
                            {
                                // Updated only when Connect reports 1, so after a failed attempt
                                // they stay empty from Disconnect and the next call tries again.
                                this.curDbs = dbs;
                                this.curSrv = srv;
                            }
                        }
                        else
                        {
                            // Same server and an open connection: the database is switched only
                            // when it differs from curDbs, so repeated SetConn calls do not call
                            // ChangeDatabase each time.
                            if (connected && dbs != this.curDbs)
                            {
                                conn.ChangeDatabase(dbs);
                                this.curDbs = dbs;
                            }
                        }
                        return connected ? (byte)1 : (byte)0;
                    }
                }
                return base.SetConn(wnd, pconn, noConnect);
            }
            catch
            {
            }
            return 0;
        }

        /// <summary>
        /// Fills in a default provider class name chosen by dbType when asmClass is empty, then
        /// defers to base.Connect. Example: dbType 1 with an empty asmClass becomes
        /// System.Data.SqlClient. A dbType outside 0 to 3 keeps the empty string. Exceptions return
        /// 0 and are logged only when showErr is true.
        /// </summary>
        public override byte Connect(string connStr, int dbType, string asmName, string asmClass, bool showErr)
        {
            try
            {
                if (asmClass == "")
                {
                    switch (dbType)
                    {
                        case 0:
                            asmClass = "System.Data.OracleClient";
                            break;
                        case 1:
                            asmClass = "System.Data.SqlClient";
                            break;
                        case 2:
                            asmClass = "CoreLab.MySql.MySqlConnection, " + REF.AsmQualifiedName("CoreLab.MySql.dll");
                            break;
                        // For dbType 3 the assembly-qualified name is tried from three DLL names
                        // in turn, stopping at the first non-empty result; if all three are empty,
                        // the class name is followed by a bare comma and space.
                        case 3:
                            asmClass = REF.AsmQualifiedName("IBM.Data.DB2.dll");
                            if (asmClass == "")
                            {
                                asmClass = REF.AsmQualifiedName("IBM.Data.DB2.9.1.0.dll");
                                if (asmClass == "")
                                {
                                    asmClass = REF.AsmQualifiedName("IBM.Data.DB2.9.1.1.dll");
                                }
                            }
                            asmClass = "IBM.Data.DB2.DB2Connection, " + asmClass;
                            break;
                    }
                }
                return base.Connect(connStr, dbType, asmName, asmClass, showErr);
            }
            catch (Exception e)
            {
                if (showErr)
                {
                    LogError(e, "Connect", connStr);
                }
            }
            return 0;
        }
        /// <summary>
        /// Clears curSrv and curDbs before base.Disconnect, so the next query-window SetConn
        /// compares its server with an empty curSrv and reconnects; exceptions are swallowed.
        /// </summary>
        public override void Disconnect()
        {
            try
            {
                curSrv = "";
                curDbs = "";
                base.Disconnect();
            }
            catch
            {
            }
        }
    }
}
