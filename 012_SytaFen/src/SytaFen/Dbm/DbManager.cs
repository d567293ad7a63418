/*
 * Connects a native caller to ADO.NET providers: it opens or adopts a connection, prepares and
 * binds commands from raw native buffers, executes them, and copies results back into native
 * memory or through an IDbManagerFetch callback. Calls depend on each other in this order: Connect
 * or SetConn, then Prepare, DescPrepare or StartBulkInsert, then Bind per parameter and Define per
 * column buffer, then Execute or ExecuteNonQuery, then Fetch or FetchRow, and finally FreeReader.
 * The instance holds one connection, one reusable command, one open reader, the Define slots and
 * any pending bulk rows in fields that these methods share. Server errors, info messages and row
 * counts are queued as ExecMsg entries, which the caller drains with GetExecMessage. Dates, times
 * and intervals cross the boundary in a packed byte layout led by a dtp flag byte; Bind reads that
 * layout and FetchRow writes it.
 */
using System;
using System.Runtime.InteropServices;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Data.OracleClient;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Reflection;
using System.Reflection.Emit;
using System.Data.Common;
using System.IO;

using SytaFen.Utils;

namespace SytaFen.Dbm
    {
    /// <summary>
    /// Exposed to COM with ClassInterfaceType.None, so COM clients reach the object only through
    /// the interfaces it implements, such as IDbManager.
    /// </summary>
    [Guid("754CF073-DB00-4e97-880D-1D88D8D514BE")]
    [ClassInterface(ClassInterfaceType.None)]
    public class DbManager: IDbManager
        {
        /// <summary>
        /// One queued message. ErrToBuf makes line zero-based. isWarn is 0 for errors, 1 for
        /// SqlErrors below class 11, and 2 for Npgsql notices and row-count messages. code carries
        /// the provider's error number, or 0.
        /// </summary>
        class ExecMsg
            {
            public string   msg;
            public int      line;
            public int      isWarn;
            public string   details;
            public int      code;

            public ExecMsg() {}
            }

        /// <summary>
        /// Bit flags for the first byte of a packed date/time buffer. Parts follow in this order:
        /// date is an Int16 year plus month and day bytes; time is hour, minute and second bytes;
        /// fraction is a format byte plus a 32-bit value of milliseconds times 1,000,000; time zone
        /// is signed offset hours and minutes.
        /// </summary>
        public  const byte dtpDate          = 0b_0001;
        public  const byte dtpTime          = 0b_0010;
        public  const byte dtpFraction      = 0b_0100;
        public  const byte dtpTimeZone      = 0b_1000;
        private const byte dtpTimeZoneName  = 0b1_0000;

        /// <summary>
        /// Up to five Define slots. Each holds the column's byte offset from defBuf, its buffer
        /// size (0 makes Fetch write a 32-bit integer) and its RawStrorage code.
        /// </summary>
        public  int[,]  defArr = new int[5,3];
        /// <summary>
        /// Set only by Connect, to whether Open left the connection open, and by FreeReader when it
        /// restores connClone; Disconnect clears it.
        /// </summary>
        public  bool    connected;
        /// <summary>
        /// True when SetConn adopted a connection that was already open. Disconnect then leaves
        /// that connection open and undisposed, SaveLastDB ignores it, and Execute stays silent on
        /// reader-conflict errors.
        /// </summary>
        public  bool    intercepted;
        /// <summary>
        /// When set, an Execute failure on a connection that is no longer open returns
        /// RESULT_BROKEN instead of logging and disconnecting.
        /// </summary>
        public  bool    ignoreBrokenConn;
        public  int     _dbType;
        public  int     _codePage;

        public  IDbConnection  conn;
        /// <summary>
        /// When non-null, FreeReader(0) disconnects the current connection and makes this one conn
        /// again.
        /// </summary>
        public  IDbConnection  connClone;
        /// <summary>
        /// Created by the first Prepare and reused afterwards. Later Prepares rebind it to conn and
        /// clear its parameters.
        /// </summary>
        public  IDbCommand     comm;
        /// <summary>
        /// The single open reader. RecordAffected, Fetch, FetchRow, GetFieldCount and DescFetch all
        /// read through it, and FreeReader closes it.
        /// </summary>
        public  IDataReader    dr;

        /// <summary>
        /// Number of Define slots filled. Prepare resets it, and so does every Fetch on return, so
        /// columns must be defined again before each Fetch.
        /// </summary>
        public  int     defCnt;
        public  int     defRowSize;
        public  IntPtr  defBuf;
        public  bool    isTeradata;

        /// <summary>
        /// When _buf is non-zero and equals _buf0, Execute writes the new reader's field count as
        /// an Int32 to the address held in _buf0.
        /// </summary>
        public  int     _buf;
        public  int     _bufLen;
        public  int     _buf0;
        public  int     _bufLen0;
        /// <summary>
        /// Running row total reported by OnStatementCompleted. It is -1 when nothing is counted,
        /// and DescPrepare resets it.
        /// </summary>
        public  int     _recAff;
        public  int     _fldCnt;
        /// <summary>
        /// Timeout used by ExecNonQuery and SynCheck. Prepare itself takes its timeout as an
        /// argument.
        /// </summary>
        public  int     _commTimeout;
        /// <summary>
        /// 0 when no showplan mode is active. Otherwise it holds the DescPrepare descType (2 or 4)
        /// that switched one on, so FreeReader(0) knows which SET statement turns it off.
        /// </summary>
        public  int     showplan;

        /// <summary>
        /// Count from the last ExecuteNonQuery. Execute, DescPrepare and ExecuteNonQuery reset it
        /// to -1, and RecordAffected reports it when no reader is held.
        /// </summary>
        private int     recAffected = -1;
        /// <summary>
        /// Error total for SynCheck. OnInfoMessage adds to it during execution, and the SynCheck
        /// catch block overwrites it.
        /// </summary>
        private int     ErrCnt;
        /// <summary>
        /// Database name saved by SaveLastDB. Connect switches back to it after reopening and then
        /// clears it, and Execute keeps it across its own Disconnect.
        /// </summary>
        private string  lastDB;
        /// <summary>
        /// Culture decimal separator captured at construction. Decimal text is normalised to '.' on
        /// the native side.
        /// </summary>
        private char    decSeparator;

        // For Bulk Copy:
        private DataTable bulkTable;
        /// <summary>
        /// Destination table and column names parsed by StartBulkInsert. Bind uses bulkCols to name
        /// the bulk table's columns.
        /// </summary>
        private string    bulkDest;
        private List<string> bulkCols;

        // For Bulk Insert Oracle:
        private List<List<object>> bulkOra;

        /// <summary>
        /// FIFO of pending messages. ErrToBuf and GetExecMessage both lock it.
        /// </summary>
        private Queue<ExecMsg>  messages;

        /// <summary>
        /// Sets the 60-second default command timeout used by ExecNonQuery and SynCheck.
        /// </summary>
        public DbManager()
            {
            SetCommTimeout(60);
            messages = new Queue<ExecMsg>();
            decSeparator = Convert.ToChar(Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator);
            }

        /// <summary>
        /// Adopts an existing connection without touching connected or intercepted, so Disconnect
        /// will close and dispose it.
        /// </summary>
        public DbManager(IDbConnection aconn): this()
            {
            conn = aconn;
            }

        /// <summary>
        /// Disposes the command if one exists. Any exception, including one from a null comm, is
        /// swallowed.
        /// </summary>
        ~DbManager()
            {
            try { comm.Dispose(); } catch {}
            }

#region Utilities

        /// <summary>
        /// While a reader is open, its RecordsAffected takes priority over the count stored by
        /// ExecuteNonQuery.
        /// </summary>
        public int RecordAffected()
            {
            if (dr != null) return dr.RecordsAffected;
            else return recAffected;
            }

        /// <summary>
        /// Routes an exception to the host logger. The context is extended with the server version
        /// when it can be read, and SqlClient errors get special handling unless the context is
        /// "Connect".
        /// </summary>
        public void LogError(Exception e, string ctx, string msg)
            {
            if (conn != null)
                {
                try { ctx = ctx + "\nServer Version: " + ((DbConnection) conn).ServerVersion; } catch {}
                }
            if (e is SqlException && ctx != "Connect")
                {
                SqlException eDB = (SqlException) e;
                // Numbers 233 and 10054 become a lost-connection balloon, and number 21 is not
                // logged. Every other number gets the detailed report below.
                if (eDB.Number == 233 || eDB.Number == 10054)
                    SA_DLL.LogBalloon("Lost database connection.\n"+eDB.Message);
                else if (eDB.Number != 21)
                    {
                    ctx = "Context:" + ctx;
                    // Number -2 is logged with only the context and message, with no error details
                    // or extra text.
                    if (eDB.Number == -2)
                        {
                        SA_DLL.LogError(ctx + '\n' + e.Message);
                        return;
                        }
                    ctx = ctx + "\nSQL Exception:" + eDB.Message;
                    ctx = ctx + "\nError code:" + eDB.ErrorCode.ToString();
                    ctx = ctx + "\nClass:" + eDB.Class.ToString();
                    ctx = ctx + "\nNumber:" + eDB.Number.ToString();
                    ctx = ctx + "\nState:" + eDB.State.ToString();
                    ctx = ctx + "\nLine number:" + eDB.LineNumber.ToString();
                    if (eDB.Procedure != null) ctx = ctx + "\nProcedure:" + eDB.Procedure.ToString();
                    if (eDB.Server != null) ctx = ctx + "\nServer:" + eDB.Server.ToString();
                    // The caller's text, such as the statement or connection string, goes last,
                    // after a blank line.
                    if (msg != string.Empty) ctx = ctx + "\n\n" + msg;

                    SA_DLL.LogErrorW(ctx, 0);
                    }
                }
            else if (e != null && e.ToString().Contains("System.Net.Sockets.SocketException") && ctx != "Connect")
                {
                // Socket failures are detected by the exception's text, so they also match when
                // wrapped as an inner exception.
                SA_DLL.LogBalloon("Lost database connection.\n"+e.Message);
                }
            else SA_DLL.LogError(e, ctx, msg);
            }

        /// <summary>
        /// Only later ExecNonQuery and SynCheck calls pick this up. It does not change an already
        /// prepared command.
        /// </summary>
        public void SetCommTimeout(int commTimeout)
            {
            _commTimeout = commTimeout;
            }

        /// <summary>
        /// Returns an empty string when there is no connection or when reading ServerVersion
        /// throws, for example on a closed connection.
        /// </summary>
        public string ServerVersion()
            {
            if (conn != null) try {return ((DbConnection) conn).ServerVersion;} catch {}
            return "";
            }

        /// <summary>
        /// Adopts a host connection. pconn points to a pointer to the connection's IUnknown.
        /// Returns 1 only if the resulting conn is open, and records that in intercepted.
        /// </summary>
        public virtual byte SetConn(int wnd, IntPtr pconn, byte noConnect)
            {
            intercepted = false;
            if (pconn != IntPtr.Zero)
            try
                {
                // Reads the IUnknown pointer stored at pconn. Read or cast failures are logged,
                // and conn keeps its previous value.
                IntPtr unk = Marshal.ReadIntPtr(pconn);
                // A stored value of 1 leaves conn unchanged.
                if (unk != (IntPtr) 1)
                    conn = (IDbConnection) Marshal.GetObjectForIUnknown(unk);
                }
            catch (Exception e)
                {
                LogError(e, "SetConn", "");
                }
            // With a zero pconn, the existing conn is tested instead, so a reused connection can
            // still count as intercepted.
            if (conn != null)
                intercepted = conn.State == ConnectionState.Open;
            return (byte) (intercepted ? 1:0);
            }

		/// <summary>
		/// Lists connection classes, one per line. With no assembly it lists the invariant names of
		/// the registered provider factories; with one it lists exported types implementing
		/// IDbConnection. Any failure returns what was collected so far.
		/// </summary>
		public string GetConnClasses(string asmName)
        	{
        	StringBuilder sb = new StringBuilder();
        	try
	        	{
				if (asmName == null) asmName = "";
				if (asmName == "")
					{
					DataTable factoryClasses = DbProviderFactories.GetFactoryClasses();  //in System.Data.Common namespace

					if (factoryClasses != null)
						{
						foreach(DataRow row in factoryClasses.Rows)
							{
						    sb.Append(row["InvariantName"].ToString());
						     sb.Append(Environment.NewLine);
							}
						}
					}
				else
					{
				    Assembly asm = Assembly.LoadFrom(asmName);
				    if (asm != null)
				    	{
					    foreach (Type type in asm.GetExportedTypes())
					    	{
					    	// Matching is by interface name, so any exported type that implements
					    	// an interface called IDbConnection is listed.
					    	if (type.GetInterface("IDbConnection") != null)
						    	{
					            sb.Append(type.ToString());
					            sb.Append(Environment.NewLine);
					        	}
					    	}
						}
					}
				}
          	catch{}
            return sb.ToString();
            }

		public void SetCodePage(int codePage)
			{
			_codePage = codePage;
			}

        /// <summary>
        /// Creates the connection if none exists, then sets connStr and opens it. Returns 1 when
        /// open and 0 on failure; failures are logged or queued depending on showErr.
        /// </summary>
        public virtual byte Connect(string connStr, int dbType, string asmName, string asmClass, bool showErr)
            {
            _dbType = dbType;

            try
                {
                // An existing connection, including an adopted one, is reused as is and only
                // reconfigured and reopened below.
                if (conn == null)
                    {
                    if (asmName == null) asmName = "";
                    if (asmClass == null) asmClass = "";
	                Assembly asm = null;
                    if (asmName != "")
                    	try
	                        {
	                		asm = Assembly.LoadFrom(asmName);
	                		// Keeps the full assembly name so the Npgsql event-args type can be
	                		// looked up by an assembly-qualified name below.
	                		if (asm != null)
                				asmName = asm.FullName;
							}
						catch {}
                    Type t;
	                // asmClass is looked up inside the loaded assembly when there is one,
	                // otherwise among the types Type.GetType can reach.
	                if (asm != null)
	                	t = asm.GetType(asmClass);
	                else
	                	t = Type.GetType(asmClass);
                    // When no type matches, asmClass is tried as a provider invariant name. For
                    // ConnTypes.SQLSERVER, a plain SqlConnection is the last fallback.
                    if(t == null)
                    	{
                    	if (asmClass != "")
                    		try
		                    	{
						    	DbProviderFactory dpf = DbProviderFactories.GetFactory(asmClass);
						    	if (dpf != null)
						    		conn = dpf.CreateConnection();
						    	}
						    catch {}

                    	if (conn == null && dbType == ConnTypes.SQLSERVER)
                        	conn = new SqlConnection();

                        // With FireInfoMessageEventOnUserErrors set, SqlClient reports user errors
                        // through InfoMessage instead of throwing, so they land in the message
                        // queue via OnInfoMessage.
                        if (conn != null && conn is SqlConnection)
                            {
                            ((SqlConnection) conn).InfoMessage += new SqlInfoMessageEventHandler(OnInfoMessage);
                            ((SqlConnection) conn).FireInfoMessageEventOnUserErrors = true;
                            }
                        if (conn == null)
                            throw new Exception("Can't find \"" + asmClass + "\" class.\n\tTry to connect the parent IDE first.");
                        }
                    else
                        {
                        // A type that can't be created, or whose instance is not an IDbConnection,
                        // throws here and ends up in the catch below.
                        conn = (IDbConnection) Activator.CreateInstance(t);
                        if (conn == null)
                            throw new Exception("Can't create instance of "+t.FullName);

                        // Npgsql notices are hooked through reflection. Any failure is ignored,
                        // and notices are then simply not queued.
                        if (t.ToString() == "Npgsql.NpgsqlConnection")
                            {
                            try
                                {
                                Type tArgs = Type.GetType("Npgsql.NpgsqlNoticeEventArgs, "+asmName);
                                // The dynamic method's first parameter is bound to this by
                                // CreateDelegate, so the delegate matches the (sender, args) shape
                                // of the Notice event.
                                var method = new DynamicMethod("NPGSQLNotice", null, new[] {this.GetType(), typeof (object), tArgs}, this.GetType());
                                var gen = method.GetILGenerator();

                                // Loads this and the event args, skipping the sender, and calls
                                // pgNotice(args).
                                gen.Emit(OpCodes.Ldarg_0);
                                gen.Emit(OpCodes.Ldarg_2);
                                gen.Emit(OpCodes.Call, GetType().GetMethod("pgNotice"));
                                gen.Emit(OpCodes.Ret);

                                EventInfo ev = t.GetEvent("Notice");
                                Delegate iv = method.CreateDelegate(ev.EventHandlerType, this);
                                MethodInfo addOnDelegateMethod = ev.GetAddMethod();
                                addOnDelegateMethod.Invoke(conn, new object[] {iv});
                                }
                            catch {}
                            }
                        }
                    }

				// Removed first, so a reused connection keeps a single handler.
				if (conn.ToString().EndsWith("OracleClient.OracleConnection"))
					{
					((OracleConnection) conn).InfoMessage -= new OracleInfoMessageEventHandler(OnOracleInfoMessage);
					((OracleConnection) conn).InfoMessage += new OracleInfoMessageEventHandler(OnOracleInfoMessage);
					}

				// The connection string is replaced only after closing, because providers reject
				// changes to an open connection. Close failures are ignored.
				if (conn.State != ConnectionState.Closed)
	                {
	                try { conn.Close(); } catch {}
	                }
                conn.ConnectionString = connStr;
                conn.Open();
                connected = conn.State == ConnectionState.Open;
                // Restores the database remembered before a failure disconnected the connection. A
                // failed switch keeps lastDB for the next attempt.
                if (connected && lastDB != null)
                    {
                    try
                        {
                        conn.ChangeDatabase(lastDB);
                        lastDB = null;
                        }
                    catch  {}
                    }
                return (byte) (connected ? 1:0);
                }
            catch (Exception e)
                {
                // With showErr the connection string is logged as extra text; otherwise the error
                // is queued for GetExecMessage.
                if (showErr) LogError(e, "Connect", connStr);
                else ErrsToBuf(e);
                }
            return 0;
            }

        public void pgNotice(object args)
            {
            if (_noticeFld == null) _noticeFld = args.GetType().GetField("Notice");
            if (_noticeFld != null)
                {
                object notice = _noticeFld.GetValue(args);
                ErrToBuf(0, 2, notice.ToString(), "", 0);
                }
            // Npgsql 3 and later expose the notice as a property instead.
            else ErrToBuf(0, 2, REF.GetPropStr(REF.GetProp(args, "Notice"), "MessageText"), "", 0);
            }

        /// <summary>
        /// Cached reflection handle for the args' Notice field. It stays null when the args expose
        /// no such field.
        /// </summary>
        FieldInfo _noticeFld;

        /// <summary>
        /// Releases the command and, unless the connection was adopted, closes and disposes the
        /// connection. All shared state is then reset, including lastDB; Execute saves lastDB
        /// around this call when it needs to keep it.
        /// </summary>
        public virtual void Disconnect()
            {
            if (comm != null)
                {
                try {comm.Dispose();} catch {}
                }
            // An adopted connection belongs to the host, so it is only dropped, never closed or
            // disposed.
            if (conn != null && !intercepted)
                {
                try
                    {
                    if (connected) conn.Close();
                    conn.Dispose();
                    }
                catch {}
                }
            connected   = false;
            intercepted = false;
            conn        = null;
            comm        = null;
            lastDB      = null;
            }

        /// <summary>
        /// isPrepare 2 only cancels the running command. Otherwise it commits a transaction left by
        /// ExecuteNonQuery and closes the reader. With 0 it also ends showplan mode, restores
        /// connClone and detaches OnStatementCompleted. Bulk buffers are dropped in every mode, and
        /// all exceptions are swallowed.
        /// </summary>
        public virtual void FreeReader(int isPrepare)
            {
            try
                {
                if (bulkTable != null)
                    {
                    bulkTable.Dispose();
                    bulkTable = null;
                    bulkCols  = null;
                    }
                if (bulkOra != null)
                    {
                    bulkOra.Clear();
                    bulkOra = null;
                    }

                if (isPrepare == 2)
                    {
                    if (comm != null) comm.Cancel();
                    }
                else
                    {
                    // Commits the transaction begun by the first ExecuteNonQuery after a Prepare.
                    // Without this, the rows would stay uncommitted.
                    if (comm != null && comm.Transaction != null)
                        {
                        comm.Transaction.Commit();
                        comm.Transaction = null;
                        }
                    if (dr != null)
                        {
                        dr.Close();
                        dr.Dispose();
                        dr = null;
                        }
                    // showplan is cleared before the SET statement runs. ExecNonQuery reaches
                    // FreeReader again through Prepare, with isPrepare 1.
                    if (isPrepare == 0 && showplan != 0)
                        {
                        string stm = showplan == 2 ? "SET SHOWPLAN_XML OFF" : "SET SHOWPLAN_ALL OFF";
                        showplan = 0;
                        ExecNonQuery(stm);
                        }

                    // Disconnect also clears intercepted, so the restored connection is marked
                    // connected but not adopted.
                    if (isPrepare == 0 && connClone != null)
                        {
                        Disconnect();
                        conn = connClone;
                        connClone = null;
                        connected = true;
                        }

                    // Detaches the handler DescPrepare adds, so repeated DescPrepare calls don't
                    // stack duplicate row-count messages.
                    if (comm != null && comm is SqlCommand) ((SqlCommand) comm).StatementCompleted -= new StatementCompletedEventHandler(OnStatementCompleted);
                    }
                }
            catch {}
            }

        /// <summary>
        /// Sets up comm for stmText with the given timeout. Returns false without a connection or
        /// on failure, and failures are logged with the statement text.
        /// </summary>
        public virtual bool Prepare(string stmText, int timeOut)
            {
            if (conn == null) return false;
            try
                {
                // Closes any previous reader and commits a pending transaction, but keeps showplan
                // mode and connClone for the statement being prepared.
                FreeReader(1);
                if (comm == null)
                    {
                    comm = conn.CreateCommand();
                    comm.CommandType = CommandType.Text;
                    // isTeradata is derived from the command's type name and later steers
                    // DescPrepare and ErrsToBuf.
                    isTeradata = comm.GetType().ToString().EndsWith("TdCommand");
					if (comm.GetType().Name.EndsWith("OracleCommand"))
						{
						try
							{
							// For Oracle commands, both fetch-size properties are set to -1
							// through REF, with the PropertyInfo cached in the ref field. Failures
							// are ignored.
							REF.SetProp(comm, "InitialLONGFetchSize", ref _InitialLONGFetchSize, -1);
							REF.SetProp(comm, "InitialLOBFetchSize", ref _InitialLOBFetchSize, -1);
							}
						catch {}
						}
                    }
                else
                    {
                    // The reused command is pointed at the current conn, which may have been
                    // replaced since, and stale parameters are removed.
                    comm.Connection = conn;
                    comm.Parameters.Clear();
                    }

                comm.CommandTimeout = timeOut;
                comm.CommandText = stmText;
                // Tells the next ExecuteNonQuery to call comm.Prepare and begin a transaction
                // once.
                justPrepared = true;
                }
            catch (Exception e)
                {
                LogError(e, "Prepare", stmText);
                return false;
                }
            // Define slots from an earlier statement are forgotten.
            defCnt = 0;
            return true;
            }

        bool justPrepared;
        PropertyInfo _InitialLONGFetchSize;
        PropertyInfo _InitialLOBFetchSize;

        /// <summary>
        /// Converts a native value to a .NET value and either stores it in the pending bulk table,
        /// appends it to Oracle array lists, or sets a command parameter. The low byte of bindType
        /// selects the RawStrorage type; any higher value means no value is bound, only the type.
        /// </summary>
        public virtual void Bind(string bindName, int bindType, IntPtr buf, int buflen, int colSize)
            {
            try
                {
                // buflen bytes are copied first, so the byte-based cases below never read past
                // buflen. The date and interval cases read buf directly.
                byte[] b = new byte[buflen];
                if (buflen > 0)
                    Marshal.Copy(buf, b, 0, buflen);

                // A bindType of 0x100 or more leaves bindValue null, which later becomes DBNull or
                // an empty bulk cell.
                bool bound = bindType < 0x100;
                object bindValue = null;
                if (bound) switch ((RawStrorage) (bindType & 0xFF))
                    {
                    case RawStrorage.rsDECIMALSTR:
                        // Decimal text always uses '.' and is adapted to the current culture
                        // before parsing, so "12.5" becomes "12,5" under a comma culture and
                        // parses to 12.5.
                        string s = Encoding.Default.GetString(b);
                        if (decSeparator != '.') s = s.Replace('.', Convert.ToChar(Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator));
                        bindValue = decimal.Parse(s);
                        break;

                    case RawStrorage.rsCHAR:
                    case RawStrorage.rsINTERVALSTR:
                        bindValue = Encoding.Default.GetString(b);
                        break;

                    case RawStrorage.rsWCHAR:
                        bindValue = Encoding.Unicode.GetString(b);
                        break;

                    case RawStrorage.rsBINARY:
                    case RawStrorage.rsTEXTBINARY:
                        bindValue = b;
                        break;

                    case RawStrorage.rsINT8:
                        // A zero-length buffer leaves bindValue null instead of failing.
                        if (b.Length < 1) break;
                        bindValue = (sbyte) b[0];
                        break;
                    case RawStrorage.rsUINT8:
                        if (b.Length < 1) break;
                        bindValue = b[0];
                        break;
                    case RawStrorage.rsINT16:
                        // BitConverter reads from offset 0. A buffer shorter than the type throws,
                        // and the catch below queues the error and rethrows it.
                        bindValue = BitConverter.ToInt16(b, 0);
                        break;
                    case RawStrorage.rsUINT16:
                        bindValue = BitConverter.ToUInt16(b, 0);
                        break;
                    case RawStrorage.rsINT32:
                        bindValue = BitConverter.ToInt32(b, 0);
                        break;
                    case RawStrorage.rsUINT32:
                        bindValue = BitConverter.ToUInt32(b, 0);
                        break;
                    case RawStrorage.rsINT64:
                        bindValue = BitConverter.ToInt64(b, 0);
                        break;
                    case RawStrorage.rsUINT64:
                        bindValue = BitConverter.ToUInt64(b, 0);
                        break;
                    case RawStrorage.rsFLOAT:
                        bindValue = BitConverter.ToSingle(b, 0);
                        break;
                    case RawStrorage.rsDOUBLE:
                        bindValue = BitConverter.ToDouble(b, 0);
                        break;

                    case RawStrorage.rsBIT:
                    case RawStrorage.rsBOOL:
                        bindValue = BitConverter.ToBoolean(b, 0);
                        break;
                    case RawStrorage.rsBITSTR:
                        // Bit i comes from bit i%8 of the i/8-th byte counted from the end, and is
                        // placed at character colSize-i-1. For example, bytes 0x02,0x05 with
                        // colSize 10 give "1000000101". An out-of-range colSize leaves bindValue
                        // null.
                        if (colSize <= 0 || colSize > b.Length*8) break;
                        StringBuilder sb = new StringBuilder(new string('0', colSize));
                        for (int i = 0; i < colSize; i++)
                            if ((b[b.Length-1-(i >> 3)] & (1 << (i%8))) != 0)
                                sb[colSize-i-1] = '1';
                        bindValue = sb.ToString();
                        break;

                    case RawStrorage.rsDATE:
                    case RawStrorage.rsTIME:
                    case RawStrorage.rsDATETIME:
                    case RawStrorage.rsDATETIMETZ:
                        int year = 0, ms = 0;
                        byte month = 0, day = 0, hour = 0, min = 0, sec = 0;
                        int traits = 1;
                        short zHour = 0, zMin = 0;
                        #region .....
                        // The flag byte sits at offset 0, so traits starts at 1 and moves past
                        // each part that the flag marks present.
                        sbyte flag = (sbyte) Marshal.ReadByte(buf);

                        if ((flag & dtpDate) != 0)
                            {
                            // With date and time present, year is read at 1, month at 3, day at 4,
                            // and hour, minute and second at 5, 6 and 7.
                            year  = Marshal.ReadInt16(buf, traits);
                            month = Marshal.ReadByte (buf, 2+traits);
                            day   = Marshal.ReadByte (buf, 3+traits);
                            traits += 4;
                            }
                        if ((flag & dtpTime) != 0)
                            {
                            hour = Marshal.ReadByte (buf, traits);
                            min  = Marshal.ReadByte (buf, 1+traits);
                            sec  = Marshal.ReadByte (buf, 2+traits);
                            traits += 3;
                            }
                        if ((flag & dtpFraction) != 0)
                            {
                            // One format byte is skipped before the 32-bit fraction. Dividing by
                            // 1,000,000 turns 250,000,000 into 250 milliseconds.
                            ms = Marshal.ReadInt32(buf, 1+traits)/1000000;
                            traits += 5;
                            }
                        if ((flag & dtpTimeZone) != 0)
                            {
                            zHour = (sbyte) Marshal.ReadByte(buf, traits);
                            zMin  = (sbyte) Marshal.ReadByte(buf, 1+traits);
                            }
                        // Parts missing from the flag stay 0, so a rsDATE buffer without the date
                        // flag fails in the DateTime constructor and is queued as an error.
                        switch ((RawStrorage) (bindType & 0xFF))
                            {
                            case RawStrorage.rsDATE:     bindValue = new DateTime(year, month, day); break;
                            case RawStrorage.rsTIME:     bindValue = new TimeSpan(0, hour, min, sec, ms); break;
                            case RawStrorage.rsDATETIME: bindValue = new DateTime(year, month, day, hour, min, sec, ms); break;
                            case RawStrorage.rsDATETIMETZ: bindValue = new DateTimeOffset(year, month, day, hour, min, sec, ms, new TimeSpan(zHour, zMin, 0)); break;
                            }
                        #endregion

                        break;

                    case RawStrorage.rsINTERVAL:
                        byte traitType = Marshal.ReadByte(buf);
                        // The Int16 at offset 1 is the sign: 1 means negative, anything else
                        // positive. Values follow as Int32s at offsets 3, 7, 11, 15 and 19.
                        int sign = Marshal.ReadInt16(buf, 1) == 1 ? -1 : 1;

                        // For trait types 1, 2 and 7, the value is a month count of years times 12
                        // plus months; for example, 2 and 3 give 27. Other trait types become a
                        // TimeSpan.
                        if (traitType == 1 ||
                            traitType == 2 ||
                            traitType == 7)
                            {
                            bindValue = (sign * Marshal.ReadInt32(buf, 3))*12 +
                                         sign * Marshal.ReadInt32(buf, 7);
                            }
                        else
                            {
                            // Days, hours, minutes and seconds, with the fraction divided by
                            // 1,000,000 into milliseconds. The sign is applied to every part.
                            bindValue = new TimeSpan(sign * Marshal.ReadInt32(buf, 3),
                                                     sign * Marshal.ReadInt32(buf, 7),
                                                     sign * Marshal.ReadInt32(buf, 11),
                                                     sign * Marshal.ReadInt32(buf, 15),
                                                     sign * Marshal.ReadInt32(buf, 19)/1000000);
                            }
                        break;

                    case RawStrorage.rsINTERVALDS:
                        int sign1 = Marshal.ReadInt16(buf, 1) == 1 ? -1 : 1;
                        bindValue = new TimeSpan(sign1 * Marshal.ReadInt32(buf, 3),
                                                 sign1 * Marshal.ReadInt32(buf, 7),
                                                 sign1 * Marshal.ReadInt32(buf, 11),
                                                 sign1 * Marshal.ReadInt32(buf, 15),
                                                 sign1 * Marshal.ReadInt32(buf, 19)/1000000);
                        break;

                    case RawStrorage.rsGUID:
                        bindValue = new Guid(b);
                        break;
                    }

                // In bulk mode, StartBulkInsert has prepared bulkTable, and values are collected
                // as rows instead of going to parameters.
                if (bulkTable != null)
                    {
                    // Everything after the first two characters of bindName is the column index,
                    // which also indexes bulkCols.
                    int colNum = int.Parse(bindName.Substring(2));
                    DataRow row;
                    // Column 0 starts a new row, and every later column fills the last row.
                    // Columns must therefore be bound in row order, each row starting with column
                    // 0.
                    if (colNum == 0)
                        {
                        row = bulkTable.NewRow();
                        bulkTable.Rows.Add(row);
                        }
                    else
                        row = bulkTable.Rows[bulkTable.Rows.Count-1];

                    // Column types are fixed while the first row is bound. The table is appended
                    // to, so columns must arrive in ascending order on that row.
                    if (bulkTable.Rows.Count == 1)
                        {
                        Type t = null;
                        switch ((RawStrorage) (bindType & 0xFF))
                            {
                            case RawStrorage.rsCHAR:
                            default:
                                t = typeof(string);
                                break;
                            case RawStrorage.rsDECIMALSTR:
                                t = typeof(decimal);
                                break;
                            case RawStrorage.rsBINARY:
                            case RawStrorage.rsTEXTBINARY:
                                t = typeof(byte[]);
                                break;
                            case RawStrorage.rsINT8:
                                t = typeof(sbyte);
                                break;
                            case RawStrorage.rsUINT8:
                                t = typeof(byte);
                                break;
                            case RawStrorage.rsINT16:
                                t = typeof(short);
                                break;
                            case RawStrorage.rsUINT16:
                                t = typeof(ushort);
                                break;
                            case RawStrorage.rsINT32:
                                t = typeof(int);
                                break;
                            case RawStrorage.rsUINT32:
                                t = typeof(uint);
                                break;
                            case RawStrorage.rsINT64:
                                t = typeof(long);
                                break;
                            case RawStrorage.rsUINT64:
                                t = typeof(ulong);
                                break;
                            case RawStrorage.rsFLOAT:
                                t = typeof(float);
                                break;
                            case RawStrorage.rsDOUBLE:
                                t = typeof(double);
                                break;

                            case RawStrorage.rsBIT:
                            case RawStrorage.rsBOOL:
                                t = typeof(bool);
                                break;
                            case RawStrorage.rsBITSTR:
                                t = typeof(string);
                                break;

                            case RawStrorage.rsDATE:
                            case RawStrorage.rsDATETIME:
                                t = typeof(DateTime);
                                break;
                            case RawStrorage.rsTIME:
                                t = typeof(TimeSpan);
                                break;
                            case RawStrorage.rsDATETIMETZ:
                                t = typeof(DateTimeOffset);
                                break;
                            case RawStrorage.rsINTERVAL:
                                byte traitType = Marshal.ReadByte(buf);
                                if (traitType == 1 ||
                                    traitType == 2 ||
                                    traitType == 7) t = typeof(short);
                                else t = typeof(TimeSpan);
                                break;
                            case RawStrorage.rsINTERVALDS:
                                t = typeof(TimeSpan);
                                break;
                            case RawStrorage.rsGUID:
                                t = typeof(Guid);
                                break;
                            }
                        bulkTable.Columns.Add(bulkCols[colNum], t);
                        }

                    // An unbound value leaves the cell DBNull.
                    if (bound) row[colNum] = bindValue;
                    }
                else
                    {
                    // A parameter is reused by name if it already exists on the command, otherwise
                    // it is created and appended. index is used below for array binding.
                    IDbDataParameter par;
                    int index = comm.Parameters.IndexOf(bindName);
                    if (index >= 0)
                        {
                        par = (IDbDataParameter) comm.Parameters[index];
                        }
                    else
                        {
                        par = comm.CreateParameter();
                        par.ParameterName = bindName;
                        index = comm.Parameters.Add(par);
                        }

                    switch ((RawStrorage) (bindType & 0xFF))
                        {
                        case RawStrorage.rsCHAR:
                        case RawStrorage.rsINTERVALSTR:
                        case RawStrorage.rsDECIMALSTR:
                            // This text value is replaced by bindValue in the final assignment
                            // below, which for rsDECIMALSTR is the parsed decimal.
                            if (bound)
                                par.Value = Encoding.Default.GetString(b);
                            par.Size = colSize;
                            par.DbType = DbType.AnsiString;
                            break;

                        case RawStrorage.rsWCHAR:
                            if (bound)
                                par.Value = Encoding.Unicode.GetString(b);
                            par.Size = colSize;
                            par.DbType = DbType.String;
                            break;

                        case RawStrorage.rsBINARY:
                        case RawStrorage.rsTEXTBINARY:
                            if (bound) par.Value = b;
                            par.Size = colSize;
                            par.DbType = DbType.Binary;
                            break;

                        case RawStrorage.rsINT8:
                            if (bound && b.Length >= 1) par.Value = (sbyte) b[0];
                            // SqlParameter has no signed byte type, so the value is widened to
                            // SmallInt. The unsigned 16, 32 and 64-bit cases below are widened in
                            // the same way.
                            if (par is SqlParameter) ((SqlParameter) par).SqlDbType = SqlDbType.SmallInt;
                            else par.DbType = DbType.SByte;
                            break;
                        case RawStrorage.rsUINT8:
                            par.DbType = DbType.Byte;
                            break;
                        case RawStrorage.rsINT16:
                            par.DbType = DbType.Int16;
                            break;
                        case RawStrorage.rsUINT16:
                            if (par is SqlParameter) ((SqlParameter) par).SqlDbType = SqlDbType.Int;
                            else
                            	try
	                            	{
	                               	par.DbType = DbType.UInt16;
	                               	}
	                               catch
	                               	{
	                               	par.DbType = DbType.Int32;
	                               	}
                            break;
                        case RawStrorage.rsINT32:
                        case RawStrorage.rsINTERVALYM:
                            par.DbType = DbType.Int32;
                            break;
                        case RawStrorage.rsUINT32:
                            if (par is SqlParameter) ((SqlParameter) par).SqlDbType = SqlDbType.BigInt;
                            else par.DbType = DbType.Int64;
                            break;
                        case RawStrorage.rsINT64:
                            par.DbType = DbType.Int64;
                            break;
                        case RawStrorage.rsUINT64:
                            if (par is SqlParameter) ((SqlParameter) par).SqlDbType = SqlDbType.BigInt;
                            else par.DbType = DbType.UInt64;
                            break;

                        case RawStrorage.rsFLOAT:
                            par.DbType = DbType.Single;
                            break;
                        case RawStrorage.rsDOUBLE:
                            par.DbType = DbType.Double;
                            break;

                        case RawStrorage.rsBIT:
                        case RawStrorage.rsBOOL:
                            par.DbType = DbType.Boolean;
                            break;
                        case RawStrorage.rsBITSTR:
                            par.DbType = DbType.AnsiString;
                            break;

                        case RawStrorage.rsTIME:
                            if (par is SqlParameter)
                                {
                                ((SqlParameter) par).SqlDbType = SqlDbType.Time;
                                ((SqlParameter) par).Size = colSize;
                                }
                            else
                                par.DbType = DbType.Time;
                            break;
                        case RawStrorage.rsDATE:
                            par.DbType = DbType.Date;
                            break;
                        case RawStrorage.rsDATETIME:
                            par.DbType = DbType.DateTime;
                            break;
                        case RawStrorage.rsDATETIMETZ:
                            par.DbType = DbType.DateTimeOffset;
                            break;
                        case RawStrorage.rsINTERVAL:
                            byte traitType1 = Marshal.ReadByte(buf);
                            if (traitType1 == 1 ||
                                traitType1 == 2 ||
                                traitType1 == 7) par.DbType = DbType.Int16;
                            else par.DbType = DbType.Time;
                            break;
                        case RawStrorage.rsINTERVALDS:
                            par.DbType = DbType.Time;
                            break;

                        case RawStrorage.rsGUID:
                            par.DbType = DbType.Guid;
                            break;

                        default:
                            par.DbType = DbType.AnsiString;
                            break;
                        }

                    // In Oracle array mode, each Bind appends one value to the list of its
                    // parameter index, and lists are added as needed. par.Value stays untouched
                    // until ExecuteNonQuery.
                    if (bulkOra != null)
						{
						while (index >= bulkOra.Count)
							bulkOra.Add(new List<object>());
                        bulkOra[index].Add(bindValue);
						}
                    else
	                    {
	                    if (bindValue == null) par.Value = System.DBNull.Value;
	                    else par.Value = bindValue;
	                    }
                	}
                }
            catch (Exception e)
                {
                // The error is queued for GetExecMessage and then rethrown, so the native caller
                // also sees the failure.
                ErrsToBuf(e);
                throw e;
                }
            }

        /// <summary>
        /// Records one output column for Fetch. The first call fixes defBuf and defRowSize, and
        /// later calls store their buffer as an offset from defBuf. Calls beyond the fifth are
        /// ignored.
        /// </summary>
        public virtual void Define(IntPtr buf, int bufSize, int rowSize, int rawSt)
            {
            int col = 0;
            if (defCnt >= 5) return;
            if (defCnt == 0)
                {
                defBuf = buf;
                defRowSize = rowSize;
                }
            else col = defCnt;
            // For example, a second buffer 16 bytes after the first gets offset 16.
            defArr[col, 0] = (int)((long) buf - (long) defBuf);

            defArr[col, 1] = bufSize;
            defArr[col, 2] = rawSt;

            defCnt++;
            }

        /// <summary>
        /// Runs comm as a reader and returns 1 when a reader was obtained. On failure it usually
        /// logs and disconnects, but keeps lastDB so the next Connect can switch back.
        /// </summary>
        public virtual byte Execute()
            {
            string presLastDB;
            try
                {
                if (comm == null || comm.Connection == null)
                    {
                    Disconnect();
                    return (byte) 0;
                    }
                // An empty command text is replaced by a single space before execution.
                if (comm.CommandText == "") comm.CommandText = " ";
                recAffected = -1;
                dr = comm.ExecuteReader();
                if (dr != null && _buf != 0 && _buf == _buf0)
                    Marshal.WriteInt32((IntPtr) _buf0, dr.FieldCount);

                SaveLastDB();
                return (byte) (dr != null ? 1 : 0);
                }
            catch (Exception e)
                {
                // With ignoreBrokenConn set, a dropped connection is reported as RESULT_BROKEN
                // without logging or disconnecting.
                if (ignoreBrokenConn && conn.State != ConnectionState.Open)
                    return (byte) DBM_WARNINGS.RESULT_BROKEN;

                // On an adopted connection, errors about an open DataReader or
                // MultipleActiveResultSets return 0 quietly and leave the host's connection alone.
                if (intercepted && (e.Message.Contains(" DataReader") ||
                                    e.Message.Contains(" MultipleActiveResultSets")))
                    return (byte) 0;
                // Errors whose text mentions a DataReader or ExecuteReader are not logged, but
                // they still cause the disconnect below.
                if (!e.Message.Contains(" DataReader") &&
                    !e.Message.Contains("ExecuteReader "))
                {
                    LogError(e, "Execute", comm.CommandText);
                }
                presLastDB = lastDB;  // keep last DB
                Disconnect();
                lastDB = presLastDB;
                }
            return 0;
            }

        /// <summary>
        /// Only for ConnTypes.SQLSERVER on an owned connection, it remembers the current database
        /// after a statement so a reconnect can switch back. An empty name is stored as null.
        /// </summary>
        void SaveLastDB()
            {
            if (conn != null && !intercepted)
                {
				if (_dbType == ConnTypes.SQLSERVER)
					{
					lastDB = conn.Database;
					if (lastDB == "") lastDB = null;
					}
				}
			}

        /// <summary>
        /// Prepares and runs a statement without results. Any exception is swallowed, and no
        /// message is queued for the caller.
        /// </summary>
        public virtual void ExecNonQuery(string stmText)
            {
            try
                {
                Prepare(stmText, _commTimeout);
                comm.ExecuteNonQuery();
                SaveLastDB();
                }
            catch {}
            }

        /// <summary>
        /// Copies UTF-16 bytes and writes a two-byte terminator after them, truncating so both fit.
        /// For example, "abc" with bufLen 6 copies 4 bytes, "ab", followed by the terminator.
        /// Returns the byte count without the terminator.
        /// </summary>
        public int StrToBufUni(SqlString str, IntPtr buf, int bufLen)
            {
            byte[] bytes = str.GetUnicodeBytes();
            int len = Math.Min(bytes.Length, bufLen-2);
            Marshal.Copy(bytes, 0, buf, len);
            Marshal.WriteInt16(buf + len, 0);
            return len;
            }

		/// <summary>
		/// Uses the _codePage encoding when one is set; otherwise a SqlString gives its own
		/// non-Unicode bytes. If that fails, or for any other input, Encoding.Default is used.
		/// </summary>
		private byte[] StrToAnsiBytes(object str)
			{
			try
				{
				if (_codePage != 0)
					return Encoding.GetEncoding(_codePage).GetBytes(str.ToString());
				else if (str is SqlString)
					return ((SqlString) str).GetNonUnicodeBytes();
				}
			catch {}
			return Encoding.Default.GetBytes(str.ToString());
			}

        /// <summary>
        /// Single-byte counterpart of StrToBufUni: at most bufLen-1 bytes are copied, followed by
        /// one zero byte.
        /// </summary>
        public int StrToBufAnsi(SqlString str, IntPtr buf, int bufLen)
            {
            byte[] bytes = StrToAnsiBytes(str);
            int len = Math.Min(bytes.Length, bufLen-1);
            Marshal.Copy(bytes, 0, buf, len);

            Marshal.WriteByte(buf + len, 0);
            return len;
            }

        /// <summary>
        /// Copies up to cnt rows from dr into the Define buffers and returns how many rows were
        /// copied. Errors are logged and the count so far is kept.
        /// </summary>
        public virtual int Fetch(int cnt)
            {
            int i = 0;
            if (dr != null) try
                {
                while (i < cnt && dr.Read())
                    {
                    int fc = dr.FieldCount;
                    // A row without fields is logged once and ends the fetch early.
                    if (fc == 0)
                        {
                        SA_DLL.LogError("The database server returned unexpected result set which cannot be processed.\n"+
                                        "If you know what is causing that, please correct the problem before "+
                                        "you continue.\nIf you don't know it and would like to avoid seeing further "+
                                        "error messages,\n"+
                                        "use the Suspend menu to suspect SQL Assistant in this session.");
                        break;
                        }
                    // Defined columns beyond the reader's field count are dropped for this fetch.
                    if (fc < defCnt) defCnt = fc;
                    // Row i starts i*defRowSize bytes after defBuf; with a row size of 64, row 2
                    // starts at offset 128.
                    long offset = (long) defBuf + i * defRowSize;
                    for (int j = 0; j < defCnt; j++)
                        {
                        // NULL values leave the target bytes untouched, so the buffer keeps
                        // whatever it already held.
                        if (!dr.IsDBNull(j))
                            {
                            object obj = dr.GetValue(j);

                            // Byte arrays are decoded as Default-encoded text before the
                            // conversions below.
                            if (obj.GetType() == typeof(byte[])) obj = Encoding.Default.GetString((byte[]) obj);

                            // rsUINT32 columns are written as 32-bit integers. A value that can't
                            // convert is written as 1.
                            if (defArr[j,2] == (int) RawStrorage.rsUINT32)
                                {
                                uint ug;
                                try
                                	{
	                                ug = Convert.ToUInt32(obj);   // Kludge for MySQL bug
	                                }
	                            catch {ug = 1;}
                                Marshal.WriteInt32((IntPtr) (offset + defArr[j,0]), (int) ug);
                                }
                            else if (defArr[j,1] == 0)
                                {
                                // A slot with size 0 takes a 32-bit integer. A value that can't
                                // convert is written as 0.
                                int g;
                                try
                                	{
	                                g = Convert.ToInt32(obj);   // Kludge for MySQL bug
	                                }
	                            catch {g = 0;}
                                Marshal.WriteInt32((IntPtr) (offset + defArr[j,0]), g);
                                }
                            else
                                {
                                // Any other slot gets the value's text, as UTF-16 for rsWCHAR and
                                // as single-byte text otherwise, truncated to the slot size.
                                SqlString s = (SqlString) obj.ToString();

                                if (defArr[j,2] == (int) RawStrorage.rsWCHAR)
                                    StrToBufUni(s,(IntPtr) (offset + defArr[j,0]), defArr[j,1]);
                                else
                                    StrToBufAnsi(s, (IntPtr) (offset + defArr[j,0]), defArr[j,1]);
                                }
                            }
                        }
                    i++;
                    }
                }
            catch (Exception e)
                {
                LogError(e, "Fetch", comm.CommandText);
                }

            defCnt = 0;
            return i;
            }

		/// <summary>
		/// True for type names starting with "date" in any case, "time" and "smalldatetime", and
		/// for "timestamp" except on ConnTypes.SQLSERVER, SYBASE_ASE and SYBASE_ASA. For example,
		/// "DATETIME2" is true, while "timestamp" on ConnTypes.SQLSERVER is false.
		/// </summary>
		private bool IsDateType(string tn)
			{
			return (tn.Length >= 4 && tn.Substring(0,4).ToLower().Equals("date")) ||
				   (tn.ToLower().Equals("timestamp") && _dbType != ConnTypes.SQLSERVER &&
				    	 _dbType != ConnTypes.SYBASE_ASE && _dbType != ConnTypes.SYBASE_ASA) ||
				   tn.ToLower().Equals("time") ||
				   tn.ToLower().Equals("smalldatetime");
			}

        /// <summary>
        /// Reads one row and hands each column to the IDbManagerFetch callback as raw bytes, in the
        /// format given by f.GetColumnType. AllocBuf(-1) marks NULL. The COM reference is released
        /// on every exit path.
        /// </summary>
        public virtual void FetchRow(IntPtr fo)
            {
            IDbManagerFetch f = (IDbManagerFetch) Marshal.GetObjectForIUnknown(fo);
            if (dr != null) try
                {
                if (!dr.IsClosed && dr.Read())
                    {
                    int n = dr.FieldCount;
                    for (int i = 0; i < n; i++)
                        {
                        bool isNull = false;
                        // If the null check itself throws, the column is treated as NULL.
                        try { isNull = dr.IsDBNull(i); } catch { isNull = true; }

                        if (isNull)
                            f.AllocBuf(-1);
                        else
                            {
                            byte[] b = new byte[0];
                            RawStrorage rt = (RawStrorage) f.GetColumnType(i);    // RawType
                            try
                                {
                                switch (rt)
                                    {
                                    case RawStrorage.rsDOUBLE: b = BitConverter.GetBytes(dr.GetDouble(i)); break;
                                    case RawStrorage.rsFLOAT: b = BitConverter.GetBytes(dr.GetFloat(i)); break;
                                    case RawStrorage.rsBIT:
                                    case RawStrorage.rsBOOL: b = BitConverter.GetBytes(dr.GetBoolean(i)); break;

                                    case RawStrorage.rsINT8:
                                    // Single-byte integers are sent as 2-byte values.
                                    case RawStrorage.rsUINT8: b = BitConverter.GetBytes((short) dr.GetByte(i)); break;
                                    case RawStrorage.rsINT16:
                                    case RawStrorage.rsUINT16: b = BitConverter.GetBytes(dr.GetInt16(i)); break;

                                    case RawStrorage.rsBITSTR:
									    //
                                        // Oracle:  The only way of discerning a BIT(1) column from a BOOLEAN is
                                        // to read the column value in object and check the type of the object:
                                        // GetValue returns bool for BIT(1) and string '0' or '1' for bit string
                                        //
                                        object o = dr.GetValue(i);
                                        if (o.GetType() == typeof(bool))
                                            {
                                            b = new byte[1];
                                            if ((bool) o) b[0] = 1;
                                            else b[0] = 0;
                                            }
                                        else
                                            {
                                            // Bit text is packed right-aligned into whole bytes.
                                            // For example, "101" needs one byte and becomes 0x05.
                                            string s = o.ToString();
                                            int    l = s.Length, n2 = l/8, n3 = ((l % 8) == 0) ? 0 : 1;
                                            b = new byte[n2 + n3];

                                            for (int j = 0; j < l; j++)
                                                if (s[l-j-1] == '1')
                                                    b[b.Length-(j >> 3)-1] |= (byte) (1 << (j % 8));
                                            }
                                        break;
                                    case RawStrorage.rsINT32:
                                    case RawStrorage.rsUINT32:
                                    case RawStrorage.rsINTERVALYM:
                                        b = BitConverter.GetBytes(dr.GetInt32(i));
                                        break;
                                    case RawStrorage.rsINT64:
                                    case RawStrorage.rsUINT64:
                                        b = BitConverter.GetBytes(dr.GetInt64(i));
                                        break;

                                    case RawStrorage.rsWCHAR:
                                        try {
                                            b = new SqlString(dr.GetString(i)).GetUnicodeBytes();
                                        }
                                        catch {b = new SqlString(dr.GetValue(i).ToString()).GetUnicodeBytes();}
                                        break;

                                    case RawStrorage.rsBINARY:
                                        b = (byte[]) dr.GetValue(i);
                                        break;

                                    case RawStrorage.rsGUID:
                                        b = ((Guid) dr.GetValue(i)).ToByteArray();
                                        break;

                                    case RawStrorage.rsDATE:
                                    case RawStrorage.rsTIME:
                                    case RawStrorage.rsDATETIME:
                                    case RawStrorage.rsDATETIMETZ:
                                    case RawStrorage.rsINTERVALDS:
                                        #region .....
                                        // Writes the same packed layout that Bind reads, with
                                        // little-endian numbers from BinaryWriter.
                                        MemoryStream ms = new MemoryStream();
                                        BinaryWriter bw = new BinaryWriter(ms);
                                        try
                                            {
                                            byte traitType = 0;
                                            object val = dr.GetValue(i);

                                            if (val.GetType() == typeof(TimeSpan))
                                                {
                                                TimeSpan span = (TimeSpan) val;
                                                if (rt == RawStrorage.rsINTERVALDS)
                                                    {
                                                    // Interval layout: a leading byte 10, an Int16 sign
                                                    // that is 1 when any part is negative, then absolute
                                                    // days, hours, minutes, seconds and milliseconds
                                                    // times 1,000,000, each as 32-bit values.
                                                    bw.Write((byte)10); // 10 bytes
                                                    bw.Write((short) (span.Days >= 0 && span.Hours >= 0 && span.Minutes >= 0 && span.Seconds >= 0 ? 0 : 1));
                                                    bw.Write((uint) Math.Abs(span.Days));
                                                    bw.Write((uint) Math.Abs(span.Hours));
                                                    bw.Write((uint) Math.Abs(span.Minutes));
                                                    bw.Write((uint) Math.Abs(span.Seconds));
                                                    bw.Write((uint) (Math.Abs(span.Milliseconds)*1000000));
                                                    }
                                                else
                                                    {
                                                    // A time-of-day TimeSpan carries a fraction only
                                                    // when milliseconds are non-zero. For example,
                                                    // 01:02:03.250 gives flag 6, bytes 1, 2, 3, format
                                                    // byte 3 and then 250,000,000.
                                                    if (span.Milliseconds == 0) traitType = dtpTime;
                                                    else traitType = dtpTime | dtpFraction;

                                                    bw.Write(traitType);
                                                    bw.Write((byte) span.Hours);
                                                    bw.Write((byte) span.Minutes);
                                                    bw.Write((byte) span.Seconds);
                                                    if (span.Milliseconds != 0)
                                                        {
                                                        bw.Write((byte) 3);  //Format of the succeeding time portion in units of bytes, right-justified with blank fill; the only allowed value is 3.
                                                        bw.Write((uint)(span.Milliseconds*1000000));
                                                        }
                                                    }
                                                }
                                            else
                                                {
                                                DateTime dt;
                                                bool hasOffset = val.GetType() == typeof(DateTimeOffset);

                                                if (hasOffset)
                                                    {
                                                    DateTimeOffset offs = (DateTimeOffset) val;
                                                    dt = offs.DateTime;
                                                    }
                                                else dt = (DateTime) val;

                                                // A DateTimeOffset sets all four flags; rsDATE sends
                                                // only the date; rsTIME sends time plus a fraction
                                                // when milliseconds exist; every other type always
                                                // sends date, time and fraction.
                                                if (hasOffset) traitType = dtpDate | dtpTime | dtpFraction | dtpTimeZone;
                                                else if (rt == RawStrorage.rsDATE) traitType = dtpDate;
                                                else if (rt == RawStrorage.rsTIME) traitType = (byte) (dtpTime | ((dt.Millisecond == 0) ? 0 : dtpFraction));
                                                else traitType = dtpDate | dtpTime | dtpFraction;

                                                bw.Write(traitType);
                                                if ((traitType & dtpDate) != 0)
                                                    {
                                                    bw.Write((short)dt.Year);
                                                    bw.Write((byte)dt.Month);
                                                    bw.Write((byte)dt.Day);
                                                    }
                                                if ((traitType & dtpTime) != 0)
                                                    {
                                                    bw.Write((byte)dt.Hour);
                                                    bw.Write((byte)dt.Minute);
                                                    bw.Write((byte)dt.Second);
                                                    }
                                                if ((traitType & dtpFraction) != 0)
                                                    {
                                                    bw.Write((byte) 3);  //Format of the succeeding fraction portion in units of bytes.
                                                                         //PG only provides milliseconds, i.e. the last digit is always 0
                                                    bw.Write((uint)(dt.Millisecond*1000000));
                                                    }
                                                if ((traitType & dtpTimeZone) != 0)
                                                    {
                                                    // The offset is sent as signed hours and minutes,
                                                    // read back by Bind at the same position.
                                                    TimeSpan t = ((DateTimeOffset) val).Offset;
                                                    bw.Write((sbyte)t.Hours);
                                                    bw.Write((sbyte)t.Minutes);
                                                    }
                                                }
                                            }
                                        finally
                                            {
                                            bw.Dispose();
                                            }
                                        b = ms.ToArray();
                                        #endregion
                                        break;

                                    case RawStrorage.rsDECIMALSTR:
                                        string st = dr.GetValue(i).ToString();
                                        // Decimal text is sent with '.', so "3,14" under a comma
                                        // culture becomes "3.14".
                                        if (decSeparator != '.') st = st.Replace(decSeparator, '.');
                                        b = StrToAnsiBytes(new SqlString(st));
                                        break;

                                    default:
                                        // Any other type is sent as single-byte text through
                                        // StrToAnsiBytes.
                                        object z = dr.GetValue(i);
                                        if (z == null) b = new byte[0];
                                        else if (z is SqlString) b = StrToAnsiBytes((SqlString) z);
                                        else b = StrToAnsiBytes(new SqlString(z.ToString()));
                                        break;
                                    }
                                int len = b.Length;

                                // A zero pointer from AllocBuf stops the row and releases the
                                // callback.
                                IntPtr pBuf = f.AllocBuf(len);
                                if (pBuf == IntPtr.Zero)
                                    {
                                    Marshal.ReleaseComObject(f);
                                    return;
                                    }
                                if (len > 0) Marshal.Copy(b, 0, pBuf, len);
                                }
                            catch
                                {
                                // A conversion failure is reported as NULL for that column, and
                                // the loop moves on to the next one.
                                if (f.AllocBuf(-1) == IntPtr.Zero)
                                    {
                                    Marshal.ReleaseComObject(f);
                                    return;
                                    }
                                }
                            }
                        }
                    }
                }
            catch {}
            Marshal.ReleaseComObject(f);
            }

        /// <summary>
        /// The running count of queued SqlErrors lets SynCheck count errors that arrive as info
        /// messages.
        /// </summary>
        public void OnInfoMessage(object sender, SqlInfoMessageEventArgs ea)
            {
            ErrCnt += ErrsToBuf(ea);
            }

        public void OnOracleInfoMessage(object sender, OracleInfoMessageEventArgs e)
            {
            // Oracle info messages are queued as errors (isWarn 0) with line -1, which ErrToBuf
            // leaves unchanged.
            ErrToBuf(-1, 0, e.Message, "", e.Code);
            }

        /// <summary>
        /// Turns each completed statement's row count into a queued "N rows affected." message,
        /// accumulating the counts in _recAff.
        /// </summary>
        public void OnStatementCompleted(object sender, StatementCompletedEventArgs ea)
            {
            // No message is queued when the reader reports -1 or when the running total already
            // equals the reader's count; the total is reset instead.
            if (dr != null && (dr.RecordsAffected == -1 || _recAff == dr.RecordsAffected))
                {
                _recAff = -1;
                return;
                }

            int    r = ea.RecordCount;
            string s;

            s = r + " row" + (r == 1 ? "" : "s") + " affected.";
            if (_recAff == -1) _recAff = r; else _recAff += r;
            ErrToBuf(1, 2, s, "", 0);
            }

        /// <summary>
        /// Runs a statement for description. descType 0 reads schema only; 2 and 4 first switch
        /// showplan XML or ALL on; 3 re-prepares the current command text instead of stmText.
        /// Returns whether a reader exists.
        /// </summary>
        public virtual bool DescPrepare(string stmText, int descType)
            {
            _recAff = -1;
            if (stmText != "" && stmText != null)
                {
                if (descType == 2 || descType == 4)
                    {
                    ExecNonQuery((descType == 2)? "SET SHOWPLAN_XML ON": "SET SHOWPLAN_ALL ON");
                    showplan = descType;
                    }
                try
                    {
	                // For a CREATE or REPLACE PROCEDURE on the isTeradata path, the command text
	                // is passed to ExecuteCreateProcedure through REF, and no reader is opened.
	                if (isTeradata)
	                    {
	                    int i = stmText.IndexOf("PROCEDURE");
	                    if (i > 0)
		                    {
		                    // The word before "PROCEDURE" is compared. For example, "REPLACE
		                    // PROCEDURE p" gives index 8 and the word "REPLACE". Text starting
		                    // with PROCEDURE is not matched.
		                    string w = stmText.Substring(0, i-1).Trim();
		                    if (w.Equals("CREATE", StringComparison.CurrentCultureIgnoreCase) ||
		                        w.Equals("REPLACE", StringComparison.CurrentCultureIgnoreCase))
		                    	{
	                    		comm.CommandText = stmText;
		                    	REF.args1[0] = true;
								REF.CallMethod(comm, "ExecuteCreateProcedure", ref _ExecuteCreateProcedure, REF.args1);
								return true;
								}
		                    }
					    }
                    if (descType != 3) Prepare(stmText, 0);
                    else                  comm.Prepare();
                    // Subscribed before execution so row counts are queued while the reader runs.
                    // FreeReader(0) removes the handler.
                    if (comm is SqlCommand) ((SqlCommand) comm).StatementCompleted += new StatementCompletedEventHandler(OnStatementCompleted);
                    recAffected = -1;
                    dr = comm.ExecuteReader(descType == 0 ? CommandBehavior.SchemaOnly : CommandBehavior.Default);
                    SaveLastDB();
                    }
                catch (Exception e)
                    {
                    // Schema-only failures (descType 0) are silent; other modes queue the error.
                    if (descType > 0) ErrsToBuf(e);
                    }
                return dr != null;
                }
            return false;
            }

        MethodInfo _ExecuteCreateProcedure;

        /// <summary>
        /// Any positive resSetNum advances exactly one result set. Returns 0 when there is no
        /// reader or no further result set.
        /// </summary>
        public int GetFieldCount(int resSetNum)
            {
            if (dr == null) return 0;
            if (resSetNum > 0 && !dr.NextResult()) return 0;
            return dr.FieldCount;
            }

        /// <summary>
        /// Describes column colId of the current reader: a RawStrorage id, an upper-case type name
        /// with size or precision appended, nullability, precision, scale and, when known, the base
        /// table.column. Errors are queued.
        /// </summary>
        public virtual void DescFetch(int colId, ref string colName, ref string dataType, ref string dataSource, ref int rawId,
                                      ref int colSize, ref bool isNull, ref int presicion, ref int scale)
            {
            if (dr != null) try
                {
                dataType = dr.GetDataTypeName(colId).ToUpper();

                DataTable sch = dr.GetSchemaTable();
                object[] row = sch.Rows[colId].ItemArray;

                // Schema columns that a provider lacks give -1, and each use below checks for
                // that.
                int idxSize    = sch.Columns.IndexOf("ColumnSize");
                int idxPresic  = sch.Columns.IndexOf("NumericPrecision");
                int idxScale   = sch.Columns.IndexOf("NumericScale");
                int idxNull    = sch.Columns.IndexOf("AllowDBNull");
                int idxLong    = sch.Columns.IndexOf("IsLong");

                int idxBaseTab = sch.Columns.IndexOf("BaseTableName");
                int idxBaseCol = sch.Columns.IndexOf("BaseColumnName");

                // Both are reset so an earlier column's values never carry over when the schema
                // has no entry.
                presicion = scale = 0;

                RawStrorage rt;
                Type t = dr.GetFieldType(colId);

                // Order matters: SQL_VARIANT goes to wide text first. A BIT type name on
                // ConnTypes.MYSQL, POSTGRESQL or REDSHIFT becomes bit text before the CLR type is
                // checked. Oracle DATE maps to rsDATETIME, and int-typed Oracle INTERVAL columns
                // to rsINTERVALYM. Unmatched types are wide text for national or XML names and for
                // ConnTypes.POSTGRESQL and REDSHIFT, and single-byte text otherwise.
                if (dataType == "SQL_VARIANT")
                    rt = RawStrorage.rsWCHAR;
                else
                if (((_dbType == ConnTypes.MYSQL || _dbType == ConnTypes.POSTGRESQL || _dbType == ConnTypes.REDSHIFT) &&
                     dataType == "BIT"))
                    rt = RawStrorage.rsBITSTR;
                else
                if (t == typeof(bool)   ) rt = (dataType == "BIT") ? RawStrorage.rsBITSTR : RawStrorage.rsBOOL;
                else
                if (t == typeof(sbyte)  ) rt = RawStrorage.rsINT8;
                else
                if (t == typeof(byte)   ) rt = RawStrorage.rsUINT8;
                else
                if (t == typeof(short)  ) rt = RawStrorage.rsINT16;
                else
                if (t == typeof(ushort) ) rt = RawStrorage.rsUINT16;
                else
                if (t == typeof(int))     rt = _dbType == ConnTypes.ORACLE && dataType.StartsWith("INTERVAL") ? RawStrorage.rsINTERVALYM : RawStrorage.rsINT32;
                else
                if (t == typeof(uint)   ) rt = RawStrorage.rsUINT32;
                else
                if (t == typeof(long))    rt = RawStrorage.rsINT64;
                else
                if (t == typeof(ulong)  ) rt = RawStrorage.rsUINT64;
                else
                if (t == typeof(float)  ) rt = RawStrorage.rsFLOAT;
                else
                if (t == typeof(double) ) rt = RawStrorage.rsDOUBLE;
                else
                if (t == typeof(DateTime) ) rt = (_dbType != ConnTypes.ORACLE && dataType.Equals("DATE")) ? RawStrorage.rsDATE :
                                                 (dataType.Equals("TIME") || dataType.Equals("BIGTIME")) ? RawStrorage.rsTIME : RawStrorage.rsDATETIME;
                else
                if (t == typeof(DateTimeOffset)) rt = RawStrorage.rsDATETIMETZ;
                else
                if (t == typeof(TimeSpan) ) rt = dataType.StartsWith("TIME") ? RawStrorage.rsTIME : RawStrorage.rsINTERVALDS;
                else
                if (t == typeof(Guid)   ) rt = RawStrorage.rsGUID;
                else
                if (t == typeof(byte[]) ) rt = RawStrorage.rsBINARY;
                else
                if (t == typeof(decimal)) rt = RawStrorage.rsDECIMALSTR;
                else
                if (dataType.StartsWith("GRAPHIC") || dataType.StartsWith("XML") ||
                    dataType.StartsWith("NVARCHAR") || dataType.StartsWith("NCLOB") || dataType.StartsWith("NTEXT") ||
                    dataType.StartsWith("NATIONAL") || dataType.StartsWith("NCHAR") ||
                    _dbType == ConnTypes.POSTGRESQL || _dbType == ConnTypes.REDSHIFT)  rt = RawStrorage.rsWCHAR;
                else
                    rt = RawStrorage.rsCHAR;

                rawId   = (int) rt;
                // Providers may leave schema cells DBNull (Npgsql does for AllowDBNull).
                colSize = idxSize!= -1 && row[idxSize] is int ? (int) row[idxSize]: 0;
                isNull  = idxNull != -1 && row[idxNull] is bool ? (bool) row[idxNull]: false;
                colName = dr.GetName(colId);

                // Unnamed columns, such as expressions, get a placeholder name.
                if (colName.Length == 0) colName = @"(No name)";

                // A type name that already carries its size or precision (Npgsql) is kept as is,
                // and so is one whose size or precision is unknown (-1 and 0 from Npgsql).
                if (colSize > 0 && !dataType.EndsWith(")") && (dataType.Contains("CHAR") || dataType.Contains("BINARY") ||(dataType.Equals("BIT") &&
                	(_dbType == ConnTypes.POSTGRESQL || _dbType == ConnTypes.REDSHIFT || _dbType == ConnTypes.MYSQL))))
                    {
                    // Long columns are shown with (MAX) instead of their size. For example,
                    // VARCHAR with size 50 becomes "VARCHAR(50)".
                    bool isLong = idxLong != -1 && row[idxLong] is bool ? (bool) row[idxLong]: false;
                    if (isLong) dataType += "(MAX)";
                    else        dataType += "(" + colSize + ")";
                    }
                else
                if (dataType.StartsWith("DEC") || dataType.StartsWith("NUM"))
                    {
                    // A precision of "0" adds nothing; otherwise, precision 10 and scale 2 turn
                    // DECIMAL into "DECIMAL(10,2)".
                    if (!dataType.EndsWith(")") && idxPresic != -1 && idxScale != -1 && row[idxPresic].ToString() != "0")
                        dataType += "(" + row[idxPresic].ToString() + "," + row[idxScale].ToString() + ")";
                    }

                if (idxPresic != -1)
                    {
                    // A precision of 255, or one that can't be parsed, is reported as 0.
                    try{presicion = int.Parse(row[idxPresic].ToString());
                        if (presicion == 255) presicion = 0;}
                    catch {presicion = 0;}
                    }

                if (idxScale != -1)
                    {
                    try
                        {
                        scale = int.Parse(row[idxScale].ToString());
                        // A scale of 255 becomes 4 for decimals and 0 for other types, and
                        // unparsable values become 0.
                        if (scale == 255)
                        	if (rt == RawStrorage.rsDECIMALSTR)
                        		scale = 4;
                        	else
                        		scale = 0;
                        }
                    catch {scale = 0;}
                    }

                // dataSource is only written when a base table name is known; otherwise the
                // caller's value is left as it was.
                if (idxBaseCol != -1 && idxBaseTab != -1 && row[idxBaseTab].ToString() != "")
                    dataSource = row[idxBaseTab].ToString() + "." + row[idxBaseCol].ToString();
                }
            catch (Exception e) {ErrsToBuf(e);}
            }

        /// <summary>
        /// Dequeues the oldest message into the ref arguments. Returns false and leaves them
        /// untouched when the queue is empty.
        /// </summary>
        public bool GetExecMessage(ref string msg, ref int line, ref int isWarn,
                                   ref string details, ref int code)
            {
            lock (messages) if (messages.Count > 0)
                {
                ExecMsg em = messages.Dequeue();
                msg     = em.msg;
                line    = em.line;
                isWarn  = em.isWarn;
                details = em.details;
                code    = em.code;
                return true;
                }
            return false;
            }

        public void ErrToBuf(int lineNum, int isWarn, string msg, string details, int code)
            {
            lock (messages)
                {
                ExecMsg em     = new ExecMsg();
                em.msg          = msg;
                // Positive line numbers become zero-based, so 5 becomes 4 and 1 becomes 0. Zero
                // and negative values are kept.
                if (lineNum > 0) lineNum--;
                em.line         = lineNum;
                em.isWarn       = isWarn;
                em.details      = details;
                em.code         = code;
                messages.Enqueue(em);
                }
            }

        /// <summary>
        /// Queues messages for an exception or SqlClient info event and returns how many SqlErrors
        /// it carried, or 1 for other exceptions.
        /// </summary>
        public int ErrsToBuf(object e)
            {
            int n = 1;
            if ((e is SqlException) || (e is SqlInfoMessageEventArgs))
                {
                SqlErrorCollection errs = e is SqlInfoMessageEventArgs? ((SqlInfoMessageEventArgs) e).Errors: ((SqlException) e).Errors;
                n = errs.Count;
                foreach (SqlError err in errs)
                    {
                    string msg = "";
                    string d = "";
                    // An error with Number and Class both 0 is queued as its bare message, without
                    // the "Msg …" header or details.
                    if (err.Number+err.Class > 0)
                        {
                        msg = "Msg "+err.Number+", Level "+err.Class+", State "+err.State;
                        if (err.Procedure != "") msg += ", Proc \""+err.Procedure+"\", Line "+err.LineNumber.ToString();
                        msg += ',';
                        msg += "    ";
                        d = "Error Level: " + err.Class + "\nMessage State: " + err.State + '\n';
                        if (err.Procedure != "")
                            d += "Procedure: " + err.Procedure + '\n';
                        if (err.Server != "")
                            d += "Server Name: " + err.Server + '\n';
                        if (err.Source != "")
                            d += "Source: " + err.Source + '\n';
                        d += "Client: " + conn.GetType().ToString() + '\n';
                        d += "Server: " + ServerVersion();
                        }
                    msg += (err.Message.StartsWith("Line ")) ? err.Message.Substring(err.Message.IndexOf(':')+2): err.Message;

                    // SqlErrors of class below 11 are queued as warnings (isWarn 1).
                    ErrToBuf(err.LineNumber, err.Class < 11 ? 1 : 0, msg, d, err.Number);

                    // For error 8179 on ConnTypes.SQLSERVER, the command is dropped so the next
                    // Prepare creates a new one.
                    if (err.Number == 8179 && _dbType == ConnTypes.SQLSERVER)
                    	try{comm.Dispose(); comm = null;} catch {};
                    }
                }
            else if (isTeradata && (Exception) e != null && ((Exception) e).InnerException != null)
            	{
            	// On the isTeradata path, the inner exception's message is queued instead of the
            	// outer one.
            	ErrToBuf(1, 0, "" + ((Exception) e).InnerException.Message, "", 0);
            	}
            else if (e.GetType().FullName == "Oracle.ManagedDataAccess.Client.OracleException")
            	{
        		// The Number and Procedure of Oracle's managed exception are read through REF by
        		// type name. If that fails, only the message is queued.
        		try
        			{
		            int    code = (int) REF.GetProp(e, "Number");
		            string proc = REF.GetPropStr(e, "Procedure");
		            string d = "";
		            if (proc != "") d += "Procedure: " + proc;
		            ErrToBuf(1, 0, ((Exception) e).Message, d, code);
        			}
        		catch
        			{
        			ErrToBuf(1, 0, ((Exception) e).Message, "", 0);
        			}
            	}
            else
                {
                ErrToBuf(1, 0, ((Exception) e).Message, "", 0);
                }
            return n;
            }

        /// <summary>
        /// Checks a statement without running it for results. ConnTypes.SQLSERVER uses "set fmtonly
        /// on", other types use a schema-only reader. Returns the number of errors seen, counting
        /// info messages as well.
        /// </summary>
        public virtual int SynCheck(string stmText)
            {
            ErrCnt = 0;
            try
                {
                CommandBehavior cmdBehavior;
                if (_dbType == ConnTypes.SQLSERVER)
                    {
                    cmdBehavior = CommandBehavior.Default;
                    ExecNonQuery("set fmtonly on");
                    }
                else
                    cmdBehavior = CommandBehavior.SchemaOnly;

                Prepare(stmText, _commTimeout);
                dr = comm.ExecuteReader(cmdBehavior);
                // Full release, so showplan, the OnStatementCompleted handler and connClone are
                // handled just as after a normal statement.
                FreeReader(0);
                }
            catch (Exception e)
            	{
            	// The exception's error count replaces any total accumulated from info messages.
            	ErrCnt = ErrsToBuf(e);
            	}
            // fmtonly is switched off whether or not the check succeeded.
            if (_dbType == ConnTypes.SQLSERVER) ExecNonQuery("set fmtonly off");
            return ErrCnt;
            }
        public string GetConnStr()
            {
            if (conn == null) return "";
            return conn.ConnectionString;
            }

        /// <summary>
        /// Creates an independent manager that copies settings and opens its own clone of the
        /// connection when the provider supports ICloneable. The command and reader are not copied.
        /// </summary>
        public IDbManager Clone()
            {
            DbManager d = new DbManager();
            d._dbType           = _dbType;
            d.connected         = connected;
            // The clone owns the connection it opens, even when this one was adopted.
            d.intercepted       = false;
            d.ignoreBrokenConn  = ignoreBrokenConn;
            d._codePage			= _codePage;
            if (conn != null && conn is ICloneable)
                {
                d.conn = (IDbConnection) ((ICloneable)conn).Clone();
                if (d.conn.State != ConnectionState.Open) d.conn.Open();
                // The clone is moved to the same current database as the original.
                if (d.conn.Database != conn.Database) d.conn.ChangeDatabase(conn.Database);

                // Info messages from the cloned connection are queued on the clone, not on this
                // instance.
                if (d.conn is SqlConnection)
                    {
                    ((SqlConnection) d.conn).InfoMessage += new SqlInfoMessageEventHandler(d.OnInfoMessage);
                    ((SqlConnection)d.conn).FireInfoMessageEventOnUserErrors = true;
                    }
                }
            return d;
            }

        /// <summary>
        /// Runs the prepared work and returns the affected row count. That is the number of bulk
        /// rows sent, the provider's count, or -1 when there is no command.
        /// </summary>
        public int ExecuteNonQuery()
            {
            recAffected = -1;
            if (bulkTable != null)
                {
                recAffected = bulkTable.Rows.Count;
                // Bulk rows are sent through SqlBulkCopy with KeepIdentity, mapping each column to
                // the destination column of the same name. This requires conn to be a
                // SqlConnection.
                using (SqlBulkCopy sbc = new SqlBulkCopy((SqlConnection) conn, SqlBulkCopyOptions.KeepIdentity, null))
                    {
                    for (int i = 0; i < bulkTable.Columns.Count; i++)
                        sbc.ColumnMappings.Add(bulkTable.Columns[i].ColumnName, bulkTable.Columns[i].ColumnName);
                    sbc.DestinationTableName = bulkDest;
                    sbc.WriteToServer(bulkTable);

                    // The new table has no columns, so the next first row bound re-creates them in
                    // Bind.
                    bulkTable = new DataTable();
                    }
                }
            else if (comm != null)
                {
                if (bulkOra != null)
                	{
                    // Each parameter receives its collected list as an array, and ArrayBindCount
                    // is taken from the first list, so every parameter must have one value per
                    // row.
                    for (int i = 0; i < bulkOra.Count; i++)
                        {
						((IDbDataParameter) comm.Parameters[i]).Value = bulkOra[i].ToArray();
						}
					REF.SetProp(comm, "ArrayBindCount", ref __ArrayBindCount, bulkOra[0].Count);
                	}
                else
                    {
                    // On the first execution after Prepare, the command is prepared once and a
                    // transaction is begun if none exists. FreeReader later commits it.
                    if (justPrepared)
                        {
                        justPrepared = false;
                        comm.Prepare();
                        if (comm.Transaction == null)
                            comm.Transaction = conn.BeginTransaction();
                        }
                    }

                recAffected = comm.ExecuteNonQuery();
                }
            return recAffected;
            }
        PropertyInfo __ArrayBindCount;

        /// <summary>
        /// Switches Bind into bulk mode for an INSERT INTO statement. A SqlConnection collects rows
        /// in a DataTable; an OracleConnection collects per-parameter arrays. Returns false for
        /// other connections or an unparsable column list.
        /// </summary>
        public bool StartBulkInsert(string stmt)
            {
            if (conn is SqlConnection)
                {
                // The destination is the text between "INTO" (matched case-sensitively) and the
                // first '('. For example, "INSERT INTO t (a, [b])" gives "t" with columns "a" and
                // "b".
                int i = stmt.IndexOf("INTO");
                int j = stmt.IndexOf('(');

                bulkDest = stmt.Substring(i + 4, j-i-4).Trim();
                bulkCols = new List<string>();

                char[] sepPar = {',', ')'};
                do
                    {
                    i = j+1;
                    j = stmt.IndexOfAny(sepPar, i);
                    // A column list without a closing ',' or ')' is rejected.
                    if (j <= -1) return false;
                    string name = stmt.Substring(i, j-i).Trim();
                    if (name.Length > 1)
                        {
                        // Names wrapped in brackets or double quotes lose their first and last
                        // character.
                        if (name[0] == '[' || name[0] == '"')
                            name = name.Substring(1, name.Length - 2);
                        }
                    bulkCols.Add(name);
                    }
                while (stmt[j] == ',');

                bulkTable = new DataTable();
                return true;
                }
            else if (conn.GetType().ToString().EndsWith("OracleConnection"))
            	{
				// The statement is prepared as usual, and each Bind then appends to the array
				// lists.
				Prepare(stmt, 0);
                bulkOra = new List<List<object>>();
            	return true;
            	}
            return false;
            }
#endregion
        }
    }
