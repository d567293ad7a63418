// Plays the native core's part for its COM services: DbManager (012), saRegExpr (013) and
// DDLLoader (016). README "Native core services (examples/CoreHost)" gives the commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using SytaFen;
using SytaFen.Dbm;

static class CoreHost
{
    /// <summary>
    /// Arguments are matched by exact count and first word. Anything else prints the usage and
    /// returns 2, while each command returns 0 on success and 1 on failure.
    /// </summary>
    static int Main(string[] a)
    {
        if (a.Length == 6 && a[0] == "db") return Db(a[1], int.Parse(a[2]), a[3], a[4], a[5]);
        if (a.Length == 4 && a[0] == "regex") return Regex(a[1], a[2], a[3]);
        if (a.Length == 8 && a[0] == "ddl") return Ddl(a);
        Console.Error.WriteLine("usage: CoreHost db <connStr> <dbType> <provider.dll> <connection class> <sql>\n" +
                                "       CoreHost regex <pattern> <text> <replacement>\n" +
                                "       CoreHost ddl <server> <user> <password> <database> <schema> <type> <name>");
        return 2;
    }

    static int Db(string connStr, int dbType, string asmName, string asmClass, string sql)
    {
        IDbManager m = new DbManager();
        // rc stays 1 unless both Connect (success is a return of 1) and DescPrepare succeed.
        int rc = 1;
        if (m.Connect(connStr, dbType, asmName, asmClass, false) == 1)
        {
            Console.WriteLine("server " + m.ServerVersion());
            if (m.DescPrepare(sql, 1))
            {
                // Index 0 is passed as the reader here and to FreeReader. Each column's raw
                // storage code is kept in raw so FetchRows can decode its cells.
                int n = m.GetFieldCount(0);
                int[] raw = new int[n];
                for (int i = 0; i < n; i++)
                {
                    string name = "", type = "", source = "";
                    int size = 0, precision = 0, scale = 0;
                    bool isNull = false;
                    m.DescFetch(i, ref name, ref type, ref source, ref raw[i], ref size, ref isNull, ref precision, ref scale);
                    Console.WriteLine("column {0} {1} {2} size {3} null {4} precision {5} scale {6}",
                                      name, type, (RawStrorage) raw[i], size, isNull, precision, scale);
                }
                FetchRows(m, raw);
                m.FreeReader(0);
                rc = 0;
            }
            m.Disconnect();
        }
        string msg = "", details = "";
        int line = 0, isWarn = 0, code = 0;
        // Messages are drained after Disconnect, and also when Connect failed, so connection
        // errors are printed too.
        while (m.GetExecMessage(ref msg, ref line, ref isWarn, ref details, ref code))
            Console.WriteLine("message line {0} level {1}: {2}", line, isWarn, msg);
        return rc;
    }

    // The fetch object is the native core's; the stand-in SytaFen.dll (stubs/native) makes one and
    // records what FetchRow writes through its AllocBuf, one record per row, read back here.
    [DllImport("SytaFen.dll")] static extern IntPtr FetchObjNew(int[] colTypes, int count);
    [DllImport("SytaFen.dll")] static extern int FetchObjRecord(IntPtr obj);

    static void FetchRows(IDbManager m, int[] raw)
    {
        string log = Path.GetTempFileName();
        // The variable is set before the fetch object is made; it names the temp file that records
        // are written to and read back from below.
        Environment.SetEnvironmentVariable("SYTAFEN_STUB_LOG", log);
        IntPtr fo = FetchObjNew(raw, raw.Length);
        // FetchRow runs at least once and repeats while FetchObjRecord reports a positive result.
        do m.FetchRow(fo); while (FetchObjRecord(fo) > 0);
        Marshal.Release(fo);
        foreach (string rec in File.ReadAllLines(log))
        {
            string[] bufs = rec.Split(' ');   // FetchRow count=N buf0=<hex>|NULL ...
            // Lines that are not FetchRow records, or that have no buffer tokens, are skipped.
            if (bufs[0] != "FetchRow" || bufs.Length < 3) continue;
            var cells = new List<string>();
            for (int i = 2; i < bufs.Length; i++)
            {
                // Token i holds column i - 2. The text after '=' is hex, two digits per byte, so
                // "0A00" gives bytes 0x0A 0x00.
                string hex = bufs[i].Substring(bufs[i].IndexOf('=') + 1);
                byte[] b = null;
                if (hex != "NULL")
                {
                    b = new byte[hex.Length / 2];
                    for (int k = 0; k < b.Length; k++) b[k] = Convert.ToByte(hex.Substring(2 * k, 2), 16);
                }
                // A NULL token leaves b null, which Cell prints as NULL.
                cells.Add(Cell((RawStrorage) raw[i - 2], b));
            }
            Console.WriteLine("row " + string.Join(" | ", cells));
        }
        File.Delete(log);
    }

    // The core reads each cell as the raw storage type DescFetch gave for its column.
    static string Cell(RawStrorage rt, byte[] b)
    {
        if (b == null) return "NULL";
        switch (rt)
        {
            // BitConverter reads in the machine's byte order, which is little-endian on Windows,
            // so bytes 0A 00 read as rsINT16 print 10.
            case RawStrorage.rsINT16: return BitConverter.ToInt16(b, 0).ToString();
            case RawStrorage.rsINT32: return BitConverter.ToInt32(b, 0).ToString();
            case RawStrorage.rsINT64: return BitConverter.ToInt64(b, 0).ToString();
            case RawStrorage.rsDOUBLE: return BitConverter.ToDouble(b, 0).ToString();
            case RawStrorage.rsBOOL: return BitConverter.ToBoolean(b, 0).ToString();
            case RawStrorage.rsWCHAR: return Encoding.Unicode.GetString(b);
            // Narrow-character and decimal-string cells are decoded with the system's default ANSI
            // code page. Unlisted types print as dash-separated hex.
            case RawStrorage.rsCHAR:
            case RawStrorage.rsDECIMALSTR: return Encoding.Default.GetString(b);
            default: return BitConverter.ToString(b);
        }
    }

    static int Regex(string pattern, string text, string replacement)
    {
        IRegularExpression re = new saRegExpr();
        re.SetExpression(pattern, false);
        // ScanText returns the match count, and GetFound gives each match's position and length in
        // text. Exit code 0 means at least one match.
        int n = re.ScanText(text);
        for (int i = 0; i < n; i++)
        {
            int pos, len;
            re.GetFound(i, out pos, out len);
            Console.WriteLine("match {0} at {1}: {2} -> {3}", i, pos, text.Substring(pos, len), re.GetReplace(i, replacement));
        }
        return n > 0 ? 0 : 1;
    }

    static int Ddl(string[] a)
    {
        // DDLLoader runs only when an SMO folder sits beside the executable.
        if (!Directory.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SMO")))
        {
            Console.Error.WriteLine("DDLLoader needs the SMO stand-in in SMO/ beside CoreHost.exe");
            return 1;
        }
        IDDLLoader l = new DDLLoader();
        // SetConnection returns 0 on failure. In that case, as with an empty DDL result, LastError
        // is printed and 1 is returned.
        if (l.SetConnection(a[1], a[2], a[3]) == 0)
        {
            Console.Error.WriteLine(l.LastError());
            return 1;
        }
        // Arguments 4 to 7 are passed in order as database, schema, object type and name.
        string ddl = l.GetDDL(a[4], a[5], a[6], a[7]);
        if (string.IsNullOrEmpty(ddl))
        {
            Console.Error.WriteLine(l.LastError());
            return 1;
        }
        Console.WriteLine(ddl);
        return 0;
    }
}
