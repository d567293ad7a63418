/*
 * Tests SytaFen.Ase's IDbManager against the fresh Toad host and temporary directory that ToadTest
 * builds for each test. SetConn on the editor window takes Toad's own open connection, and
 * Disconnect leaves it open. SetConn on a window outside an editor takes nothing, so Connect must
 * open SQLite itself. The last test runs the whole host example as a separate process.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using SytaFen.Dbm;
using ToadHost;
using Xunit;

namespace Toad.Tests {
	public class DbManagerTests : ToadTest {
		readonly IDbManager db = new SytaFen.Ase.DbManager();

		[Fact]
		public void SetConn_TakesToadsOpenConnectionAndLeavesItOpen() {
			Toad.Document.SelectedDatabase = "hr";
			// A result of 1 means the editor's connection was taken; the schema checked at the end
			// is the "hr" selected just before.
			Assert.Equal(1, db.SetConn((int)Toad.EditorWnd, IntPtr.Zero, 0));
			Assert.Equal("King\nBlake\nClark\n", Core.Query(db, "SELECT name FROM emp ORDER BY id"));
			// Disconnect has to leave the connection open, because it is the same one Toad keeps
			// using.
			db.Disconnect();
			Assert.Equal(ConnectionState.Open, Toad.Db.State);
			Assert.Equal("hr", ((Quest.Toad.Db.Connection)((Quest.Toad.Editor.ConnectionPanelCtrl)Toad.Document.Editor.Parent).Connection).Schema);
		}

		// Outside an editor nothing is taken; the core then connects on its own.
		[Fact]
		public void SetConn_OutsideAnEditor_LeavesTheCoreToConnect() {
			// The main window is no editor, so 0 comes back and nothing is taken.
			Assert.Equal(0, db.SetConn((int)Toad.Main.Handle, IntPtr.Zero, 0));
			Assert.Equal(1, db.Connect("Data Source=" + Path.Combine(Dir, "toad.db"), ConnTypes.SQLITE, "", "Mono.Data.Sqlite", false));
			Assert.Equal("Clark\n", Core.Query(db, "SELECT name FROM emp WHERE id = 3"));
			db.Disconnect();
		}

		// The whole example, as its README command runs it, ends cleanly (no crash at exit).
		[Fact]
		public void Example_RunsThroughAndExitsCleanly() {
			ProcessStartInfo psi = new ProcessStartInfo("mono", "ToadHost.exe --no-ui") {
				UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
				WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
			};
			using (Process p = Process.Start(psi)) {
				// Standard output is read to its end before WaitForExit, so a full pipe cannot
				// block the child process.
				string output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				Assert.Contains("names: King Blake Clark", output);
				Assert.Equal(0, p.ExitCode);
			}
		}
	}
}
