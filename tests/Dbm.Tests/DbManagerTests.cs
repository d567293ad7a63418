/*
 * Runs DbManager against a live PostgreSQL server: connecting through a provider assembly and
 * class name, adopting a connection the host already opened, fetching defined columns into
 * caller-owned row buffers, describing columns and streaming rows to a native fetch object,
 * queuing syntax errors and notices, committing bound inserts, and cloning sessions. The helpers
 * cover opening a manager (Open), running side queries on a separate Npgsql connection (Sql),
 * draining the message queue (Messages) and fetching a single integer (FetchInt). Tests that need
 * tables drop and recreate them through Sql before they open a manager.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using Npgsql;
using SytaFen.Dbm;
using Xunit;

// Plays the native core against the PostgreSQL server that .ci/run starts (SYTAFEN_PG).
public class DbManagerTests
{
    /// <summary>
    /// Read once per test run; without SYTAFEN_PG the tests expect a server on port 55432 with a
    /// database named sytafen.
    /// </summary>
    static readonly string Cs = Environment.GetEnvironmentVariable("SYTAFEN_PG")
        ?? "Host=127.0.0.1;Port=55432;Username=postgres;Database=sytafen";
    /// <summary>
    /// The provider assembly passed to Connect and GetConnClasses is expected in the test output
    /// folder, beside the test assembly.
    /// </summary>
    static readonly string Asm = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Npgsql.dll");

    // The native core's fetch object, from the stand-in SytaFen.dll (stubs/native).
    [DllImport("SytaFen.dll")] static extern IntPtr FetchObjNew(int[] colTypes, int count);
    [DllImport("SytaFen.dll")] static extern int FetchObjRecord(IntPtr obj);

    /// <summary>
    /// Connect returns 1 on success, so a test that uses this helper fails at its first line when
    /// the server cannot be reached.
    /// </summary>
    static IDbManager Open()
    {
        IDbManager m = new DbManager();
        Assert.Equal(1, m.Connect(Cs, ConnTypes.POSTGRESQL, Asm, "Npgsql.NpgsqlConnection", false));
        return m;
    }

    /// <summary>
    /// Runs on its own short-lived connection, so it sees only data another session has committed;
    /// BoundInsertIsCommittedByFreeReader depends on this to see zero rows before FreeReader.
    /// </summary>
    static object Sql(string sql)
    {
        using (var c = new NpgsqlConnection(Cs))
        {
            c.Open();
            return new NpgsqlCommand(sql, c).ExecuteScalar();
        }
    }

    /// <summary>
    /// Calls GetExecMessage until it returns false, so the queue is empty afterwards and a second
    /// call returns an empty list. Each entry is "isWarn:msg"; for example, a syntax error gives
    /// "0:42601: ..." and a raised notice gives "2:hello 42".
    /// </summary>
    static List<string> Messages(IDbManager m)
    {
        var l = new List<string>();
        string msg = "", details = "";
        int line = 0, isWarn = 0, code = 0;
        while (m.GetExecMessage(ref msg, ref line, ref isWarn, ref details, ref code))
            l.Add(isWarn + ":" + msg);
        return l;
    }

    /// <summary>
    /// Defines one 4-byte rsINT32 buffer for column 0, then requires Execute and Fetch(1) to each
    /// return 1. The value stays in the caller's buffer after FreeReader, so it is read only after
    /// the reader is freed and before the memory is released.
    /// </summary>
    static int FetchInt(IDbManager m, string sql)
    {
        IntPtr buf = Marshal.AllocHGlobal(4);
        m.Prepare(sql, 10);
        m.Define(buf, 0, 4, (int) RawStrorage.rsINT32);
        Assert.Equal(1, m.Execute());
        Assert.Equal(1, m.Fetch(1));
        m.FreeReader(1);
        int v = Marshal.ReadInt32(buf);
        Marshal.FreeHGlobal(buf);
        return v;
    }

    /// <summary>
    /// Copies the bytes into memory from AllocHGlobal, which gives Bind a stable address that the
    /// garbage collector cannot move.
    /// </summary>
    static IntPtr Buf(byte[] b)
    {
        IntPtr p = Marshal.AllocHGlobal(b.Length);
        Marshal.Copy(b, 0, p, b.Length);
        return p;
    }

    [Fact]
    public void ConnectsAndListsProviderClasses()
    {
        IDbManager m = Open();
        Assert.Contains("Npgsql.NpgsqlConnection", m.GetConnClasses(Asm));
        // Only the first space-separated word of the server's own "show server_version" is
        // compared, as a prefix of ServerVersion.
        Assert.StartsWith(Sql("show server_version").ToString().Split(' ')[0], m.ServerVersion());
        m.Disconnect();

        IDbManager bad = new DbManager();
        // The appended Database key takes the place of the earlier one. Connect then returns 0,
        // and the reason, naming the database, waits in the message queue.
        Assert.Equal(0, bad.Connect(Cs + ";Database=no_such_db", ConnTypes.POSTGRESQL, Asm, "Npgsql.NpgsqlConnection", false));
        Assert.Contains("no_such_db", Messages(bad)[0]);
    }

    [Fact]
    public void AdoptedConnectionIsLeftOpenByDisconnect()
    {
        using (var host = new NpgsqlConnection(Cs))
        {
            host.Open();
            // The slot holds the IUnknown pointer of the host's open connection, which SetConn
            // reads to adopt that same object.
            IntPtr slot = Marshal.AllocHGlobal(IntPtr.Size);
            Marshal.WriteIntPtr(slot, Marshal.GetIUnknownForObject(host));
            IDbManager m = new DbManager();
            Assert.Equal(1, m.SetConn(0, slot, 0));
            // Equal backend process ids show that the manager runs its queries in the host's own
            // session, not in a new one.
            Assert.Equal(host.ProcessID, FetchInt(m, "select pg_backend_pid()"));
            // A clone owns a new connection of its own, which its Disconnect must close.
            IDbManager c = m.Clone();
            // Reads DbManager's conn member through a cast, so this test depends on that member
            // being accessible here.
            IDbConnection cc = ((DbManager) c).conn;
            c.Disconnect();
            Assert.Equal(ConnectionState.Closed, cc.State);
            m.Disconnect();
            // Disconnecting the adopting manager must leave the host's connection open, because
            // the host still owns it.
            Assert.Equal(ConnectionState.Open, host.State);

            Marshal.WriteIntPtr(slot, (IntPtr) 1);   // none supplied
            Assert.Equal(0, new DbManager().SetConn(0, slot, 0));
        }
    }

    [Fact]
    public void DefinedColumnsAreFetchedIntoRowBuffers()
    {
        IDbManager m = Open();
        const int stride = 16, rows = 2;
        // Two rows of 16 bytes each, 32 bytes in all: row r keeps its int at buf + 16*r and its
        // string at buf + 16*r + 8.
        IntPtr buf = Marshal.AllocHGlobal(stride * rows);
        m.Prepare("select i, s from (values (1, 'one'), (2, 'two'), (3, 'three')) v(i, s) order by i", 10);
        // Column 1 (not only column 0) must be fetched; its 5-byte buffer cuts "three" to "thre".
        m.Define(buf, 0, stride, (int) RawStrorage.rsINT32);
        m.Define(buf + 8, 5, stride, (int) RawStrorage.rsCHAR);
        Assert.Equal(1, m.Execute());
        Assert.Equal(2, m.Fetch(rows));
        // The first Fetch(2) fills both rows, so row 1 (offset 16) holds 2, and offset 24 holds
        // "two".
        Assert.Equal(2, Marshal.ReadInt32(buf + stride));
        Assert.Equal("two", Marshal.PtrToStringAnsi(buf + stride + 8));
        m.Define(buf, 0, stride, (int) RawStrorage.rsINT32);
        m.Define(buf + 8, 5, stride, (int) RawStrorage.rsCHAR);
        // Only row 3 is left, so Fetch returns 1 and writes it into row 0. PtrToStringAnsi stops
        // at the first zero byte, so "thre" shows that the fetch wrote a terminator within the 5
        // bytes.
        Assert.Equal(1, m.Fetch(rows));
        Assert.Equal(3, Marshal.ReadInt32(buf));
        Assert.Equal("thre", Marshal.PtrToStringAnsi(buf + 8));
        // A fetch after the last row returns 0.
        Assert.Equal(0, m.Fetch(rows));
        m.FreeReader(1);
        m.Disconnect();
    }

    [Fact]
    public void DescribedRowsAreStreamedToTheFetchObject()
    {
        Sql("drop table if exists t_desc; create table t_desc (id int not null, name varchar(10), amount numeric(5,2));" +
            "insert into t_desc values (1, 'ab', 1.5), (2, null, null)");
        // The native side writes its records to the file named by SYTAFEN_STUB_LOG, and the test
        // reads them back after Disconnect.
        string log = Path.GetTempFileName();
        Environment.SetEnvironmentVariable("SYTAFEN_STUB_LOG", log);
        IDbManager m = Open();
        Assert.True(m.DescPrepare("select id, name, amount, name::varchar as v, amount::numeric as n from t_desc order by id", 1));
        int n = m.GetFieldCount(0);
        int[] raw = new int[n];
        var cols = new List<string>();
        for (int i = 0; i < n; i++)
        {
            string name = "", type = "", source = "";
            int size = 0, precision = 0, scale = 0;
            bool isNull = false;
            m.DescFetch(i, ref name, ref type, ref source, ref raw[i], ref size, ref isNull, ref precision, ref scale);
            // Each column becomes one line, for example "id INTEGER rsINT32 -1 False 0 0". Size is
            // -1 unless the type has a length, such as varchar(10). The casts to plain varchar and
            // numeric drop size, precision and scale.
            cols.Add(string.Join(" ", name, type, (RawStrorage) raw[i], size, isNull, precision, scale));
        }
        Assert.Equal(new[] { "id INTEGER rsINT32 -1 False 0 0", "name CHARACTER VARYING(10) rsWCHAR 10 False 0 0",
                             "amount NUMERIC(5, 2) rsDECIMALSTR -1 False 5 2",
                             "v CHARACTER VARYING rsWCHAR -1 False 0 0", "n NUMERIC rsDECIMALSTR -1 False 0 0" }, cols);
        Assert.Empty(Messages(m));

        // The storage codes collected from DescFetch tell the fetch object how to lay out each of
        // the five columns.
        IntPtr fo = FetchObjNew(raw, n);
        // Three rounds for two rows: the third FetchRow finds no row, which the log shows as
        // "count=0".
        for (int i = 0; i < 3; i++)
        {
            m.FetchRow(fo);
            FetchObjRecord(fo);
        }
        // Releases the COM reference that FetchObjNew handed to the test.
        Marshal.Release(fo);
        Assert.Equal(0, m.GetFieldCount(1));
        m.FreeReader(0);
        m.Disconnect();
        Assert.Equal(new[] { "FetchRow count=5 buf0=01000000 buf1=61006200 buf2=312e3530 buf3=61006200 buf4=312e3530",
                             "FetchRow count=5 buf0=02000000 buf1=NULL buf2=NULL buf3=NULL buf4=NULL",
                             "FetchRow count=0" },
                     File.ReadAllLines(log));
    }

    [Fact]
    public void SyntaxErrorsAndNoticesAreQueued()
    {
        IDbManager m = Open();
        // SynCheck returns 1 for a statement with errors and 0 for a valid one; the error goes to
        // the message queue with isWarn 0.
        Assert.Equal(1, m.SynCheck("selec 1 from pg_class"));
        Assert.Equal(new[] { "0:42601: syntax error at or near \"selec\"" }, Messages(m));
        Assert.Equal(0, m.SynCheck("select 1 from pg_class"));
        Assert.Empty(Messages(m));

        // The notice comes from running the DO block. It is read only after FreeReader(0), carries
        // isWarn 2, and has 42 substituted for %.
        Assert.True(m.DescPrepare("do $$ begin raise notice 'hello %', 42; end $$", 1));
        m.FreeReader(0);
        Assert.Equal(new[] { "2:hello 42" }, Messages(m));
        m.Disconnect();
    }

    [Fact]
    public void BoundInsertIsCommittedByFreeReader()
    {
        Sql("drop table if exists t_ins; create table t_ins (id int, name text)");
        IDbManager m = Open();
        // Bulk insert serves SQL Server and Oracle only; elsewhere the rows go one by one.
        Assert.False(m.StartBulkInsert("INSERT INTO t_ins (id, name) VALUES (@xx0, @xx1)"));
        // The statement uses named @ parameters, and Bind names them without the @. A rsCHAR value
        // is given as raw ASCII bytes with their exact length and no terminator.
        Assert.True(m.Prepare("insert into t_ins values (@id, @name)", 10));
        foreach (var row in new[] { Tuple.Create(7, "seven"), Tuple.Create(8, "eight") })
        {
            IntPtr id = Buf(BitConverter.GetBytes(row.Item1)), name = Buf(System.Text.Encoding.ASCII.GetBytes(row.Item2));
            m.Bind("id", (int) RawStrorage.rsINT32, id, 4, 0);
            m.Bind("name", (int) RawStrorage.rsCHAR, name, row.Item2.Length, 10);
            Assert.Equal(1, m.ExecuteNonQuery());
        }
        // count(*) comes back as a long. The rows are not yet visible to Sql's separate session
        // until FreeReader(1) commits them.
        Assert.Equal(0L, Sql("select count(*) from t_ins"));
        m.FreeReader(1);
        Assert.Equal("7 seven,8 eight", Sql("select string_agg(id || ' ' || name, ',' order by id) from t_ins"));
        m.Disconnect();
    }

    [Fact]
    public void CloneOpensSecondSessionOnSameDatabase()
    {
        IDbManager m = Open();
        IDbManager c = m.Clone();
        Assert.Equal(m.GetConnStr(), c.GetConnStr());
        // Different backend process ids show that the clone opened its own session with the same
        // connection string.
        Assert.NotEqual(FetchInt(m, "select pg_backend_pid()"), FetchInt(c, "select pg_backend_pid()"));
        c.Disconnect();
        // Disconnecting the clone leaves the original manager able to run queries.
        Assert.Equal(1, FetchInt(m, "select 1"));
        m.Disconnect();
    }
}
