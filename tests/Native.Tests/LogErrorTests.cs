/*
 * Checks how UTL.LogError, SA_DLL.LogError and DbManager.LogError format the text they pass to the
 * native LogErrorW, and when they ask for a message box. The records are read back from a log file
 * unique to this run. Records are matched with Contains or IndexOf, so records left by other tests
 * in the same file do not matter.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Native.Tests
{
    // Error logging of the parts reaching the native logger (stubs/native SytaFenPrefs.dll),
    // read back from the stand-ins' record file.
    public class LogErrorTests
    {
        /// <summary>
        /// A GUID in "N" format gives each run its own file, so records from an earlier run never
        /// mix in.
        /// </summary>
        static readonly string Log = Path.Combine(Path.GetTempPath(), "native-tests-" + Guid.NewGuid().ToString("N") + ".log");

        /// <summary>
        /// Runs before the first test of this class, so the variable is in place before these tests
        /// reach the native logger.
        /// </summary>
        static LogErrorTests()
        {
            Environment.SetEnvironmentVariable("SYTAFEN_STUB_LOG", Log);
        }

        // A record line as the stand-in writes it: strings quoted, with \ " newline escaped.
        static string Quote(string s)
        {
            // Backslashes are doubled first, so the escapes added by the later replacements are
            // not doubled again; for example, a, newline, b becomes "a\nb" written with one
            // backslash.
            return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t") + "\"";
        }

        static string[] Records()
        {
            // When nothing has been logged yet, there is no file, and the result is an empty
            // array.
            return File.Exists(Log) ? File.ReadAllLines(Log) : new string[0];
        }

        [Fact]
        public void UtlLogErrorShowsBoxOnlyForConnect()
        {
            var e = new InvalidOperationException("server utl-a not found");
            // The third argument appears in neither record.
            SytaFen.Utils.UTL.LogError(e, "Connect", "ignored");
            SytaFen.Utils.UTL.LogError(e, "Describe", "ignored");

            var r = Records();
            // Only the Connect context asks for a message box (msgBox=1), and its text carries
            // just the exception message. Other contexts log msgBox=0 with the exception's full
            // ToString.
            Assert.Contains("LogErrorW msgBox=1 text=" + Quote("Context: Connect\nMessage: server utl-a not found"), r);
            Assert.Contains("LogErrorW msgBox=0 text=" + Quote("Context: Describe\n" + e), r);
        }

        [Fact]
        public void DbmLogErrorGoesThroughLoadProcAddr()
        {
            var e = new InvalidOperationException("dbm-b failed");
            SytaFen.Utils.SA_DLL.LogError(e, "Prepare", "select 1");

            var r = Records().ToList();
            // SA_DLL appends the SQL on its own line after the exception. at > 0 requires that a
            // record comes before it.
            int at = r.IndexOf("LogErrorW msgBox=0 text=" + Quote("Context: Prepare\n" + e + "\nselect 1"));
            Assert.True(at > 0, string.Join("\n", r));
            // The record just before must show that LogErrorW was looked up with a nonzero module
            // handle and found, so SA_DLL resolves the entry when it logs.
            Assert.Matches("^GetProcAddress handle=[1-9][0-9]* name=\"LogErrorW\" found=1$", r[at - 1]);
        }

        // A syntax error from SQL Server (built as SqlClient does: it has no public constructor)
        // is logged with its details, not shown as a lost connection.
        [Fact]
        public void DbmLogErrorLogsSqlErrorDetails()
        {
            const BindingFlags nb = BindingFlags.NonPublic | BindingFlags.Instance;
            var err = (SqlError) typeof(SqlError).GetConstructor(nb, null, new[] { typeof(int), typeof(byte), typeof(byte),
                typeof(string), typeof(string), typeof(string), typeof(int), typeof(Exception) }, null)
                .Invoke(new object[] { 102, (byte) 1, (byte) 15, "srv", "Incorrect syntax near 'selec'.", null, 1, null });
            var errs = (SqlErrorCollection) Activator.CreateInstance(typeof(SqlErrorCollection), true);
            typeof(SqlErrorCollection).GetMethod("Add", nb).Invoke(errs, new object[] { err });
            // CreateException is non-public and takes the error collection and a server version
            // string.
            var e = (SqlException) typeof(SqlException).GetMethod("CreateException", BindingFlags.NonPublic | BindingFlags.Static,
                null, new[] { typeof(SqlErrorCollection), typeof(string) }, null).Invoke(null, new object[] { errs, "15.0" });
            new SytaFen.Dbm.DbManager().LogError(e, "Execute", "selec 1");

            // DbManager writes "Context:" with no space, unlike UTL. The Class, Number, State,
            // Line number and Server fields echo the values given to the SqlError, and a blank
            // line separates them from the SQL.
            Assert.Contains("LogErrorW msgBox=0 text=" + Quote("Context:Execute\nSQL Exception:" + e.Message + "\n" +
                "Error code:-2146232060\nClass:15\nNumber:102\nState:1\nLine number:1\nServer:srv\n\nselec 1"), Records());
        }
    }
}
