// Toad host example: ToadHost plays Toad (its main form, an editor with some SQL and its own open
// connection to an SQLite database, from the stand-ins in stubs/Toad); Core plays the native core,
// which loads 003 and 007 inside Toad and calls them through IBars, IEditor, IsaDocumentManager and
// IDbManager. Clicked menu items reach the native stand-in's PostMessage (see SYTAFEN_STUB_LOG).
using System;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Quest.Toad.Editor;
using Quest.Toad.Gui;
using SytaFen.Ase;
using SytaFen.Dbm;
using SytaFen.Eltavan;

namespace ToadHost {
	public class ToadHost : IDisposable {
		public readonly IDbConnection Db;
		public readonly MainForm Main;
		public readonly string SqlFile;
		public const string Sql = "SELECT id, name\nFROM emp\nWHERE id > 1\nORDER BY name;\n";

		// Makes (once) the database and a SQL file in dir, and opens that file in Toad.
		public ToadHost(string dir) {
			Db = DbProviderFactories.GetFactory("Mono.Data.Sqlite").CreateConnection();
			Db.ConnectionString = "Data Source=" + Path.Combine(dir, "toad.db");
			Db.Open();
			using (IDbCommand cmd = Db.CreateCommand()) {
				cmd.CommandText = "CREATE TABLE IF NOT EXISTS emp (id INTEGER PRIMARY KEY, name TEXT);" +
				                  "INSERT OR IGNORE INTO emp VALUES (1, 'King'), (2, 'Blake'), (3, 'Clark');";
				cmd.ExecuteNonQuery();
			}
			SqlFile = Path.Combine(dir, "query.sql");
			File.WriteAllText(SqlFile, Sql);
			Main = new MainForm(new Quest.Toad.Db.Connection(Db)) { Text = "Toad (stand-in)", Size = new Size(800, 500) };
			Main.Show();
			Main.OpenFile(SqlFile);
		}

		public EditorForm Document { get { return (EditorForm)Main.ActiveDocument; } }
		public IntPtr EditorWnd { get { return Document.Editor.Handle; } }

		public void Dispose() { Main.Dispose(); Db.Dispose(); }
	}

	public static class Core {
		// The product's menu, as the core fills it: a command, a separator, a submenu with a checked
		// item, a disabled command; then the menu is shown at the top and in the editor's context menu.
		public static IBars AddMenus(IntPtr editorWnd) {
			IBars bars = new XtraBars();
			bars.SetMenuWnd(editorWnd);
			bars.SetMenuItem("Format\tCtrl+Shift+F", 0, 0, 60915, 0, 0, IntPtr.Zero);
			bars.SetMenuItem("", 0, 1, 0, 0, 0, IntPtr.Zero);
			bars.SetMenuItem("Code", 0, 2, 60950, 0, 7001, IntPtr.Zero);
			bars.SetMenuItem("Tracking", 7001, 0, 60911, 8, 0, IntPtr.Zero);
			bars.SetMenuItem("Syntax check", 0, 3, 60897, 1, 0, IntPtr.Zero);
			bars.UpdateMenus(editorWnd, true, true, false);
			return bars;
		}

		// Runs a query on the connection DbManager takes for the editor; one UTF-16 column per row.
		public static string Query(IDbManager db, string sql) {
			StringBuilder rows = new StringBuilder();
			IntPtr buf = Marshal.AllocHGlobal(200);
			try {
				if (!db.Prepare(sql, 30) || db.Execute() != 1) return null;
				for (;;) {
					db.Define(buf, 200, 200, (int)RawStrorage.rsWCHAR);
					if (db.Fetch(1) != 1) break;
					rows.Append(Marshal.PtrToStringUni(buf)).Append('\n');
				}
				db.FreeReader(0);
			} finally { Marshal.FreeHGlobal(buf); }
			return rows.ToString();
		}

		static IBars menus; // the core keeps its menus while Toad runs

		public static void Run(ToadHost toad, TextWriter log) {
			IntPtr wnd = toad.EditorWnd;
			menus = AddMenus(wnd);

			IEditor ed = new Editor();
			IntPtr sel = Marshal.AllocHGlobal(16);
			ed.SetCurSel(wnd, 7, 11);
			ed.GetCurSel(wnd, sel);
			log.WriteLine("IsAse {0}, selection {1}-{2} on line {3}, {4} lines", ed.IsAse(wnd),
			              Marshal.ReadInt32(sel), Marshal.ReadInt32(sel, 8), Marshal.ReadInt32(sel, 4), ed.GetLineCount(wnd));
			Marshal.FreeHGlobal(sel);

			IsaDocumentManager dm = new ToadDocumentManager();
			IntPtr unk = dm.Init(toad.Main.Handle);
			IsaDocuments docs = (IsaDocuments)Marshal.GetObjectForIUnknown(unk);
			log.WriteLine("{0} document(s), the first is {1}", docs.GetCount(), docs.GetItem(1).GetName());
			Marshal.Release(unk);

			IDbManager db = new SytaFen.Ase.DbManager();
			log.WriteLine("Toad's connection taken: {0}; names: {1}", db.SetConn((int)wnd, IntPtr.Zero, 0),
			              Query(db, "SELECT name FROM emp ORDER BY id").Replace('\n', ' '));
		}

		[STAThread]
		static void Main(string[] args) {
			string dir = Path.Combine(Path.GetTempPath(), "ToadHost");
			Directory.CreateDirectory(dir);
			using (ToadHost toad = new ToadHost(dir)) {
				Run(toad, Console.Out);
				if (Array.IndexOf(args, "--no-ui") < 0) Application.Run(toad.Main);
			}
		}
	}
}
