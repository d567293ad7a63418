// Stand-in for the Toad host program's own classes (Quest.Toad): the MDI main form with its
// document list and main menu bar, the editor form with its editor panel and context menu, Toad's
// connection object and the global that holds the main form. Only what 003, 007 and the host
// example reach, by the names they use.
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Windows.Forms;
using ActiproSoftware.SyntaxEditor;
using DevExpress.XtraBars;

namespace Quest.Toad.Util {
	public static class Global {
		public static Quest.Toad.Gui.MainForm mainForm;
	}
}

namespace Quest.Toad.Db {
	// Wraps the session Toad opened; SetConn of 007 reads the private field.
	public class Connection {
		private IDbConnection foregroundConnection;
		public Connection(IDbConnection conn) { foregroundConnection = conn; }
		public string Schema { get; private set; }
		public void ChangeSchema(IDbConnection conn, string schema) { Schema = schema; }
	}
}

namespace Quest.Toad.Editor {
	// The panel around the editor: it holds the context menu and the editor's connection.
	public class ConnectionPanelCtrl : UserControl {
		public PopupMenu PopupMenu = new PopupMenu();
		public Quest.Toad.Db.Connection Connection { get; set; }

		public ConnectionPanelCtrl(SyntaxEditor editor) {
			// Toad's own entries; 003 puts its submenu before the first one.
			foreach (string name in new[] { "Cut", "Copy", "Paste" })
				PopupMenu.AddItem(new BarButtonItem { Caption = name });
			editor.Dock = DockStyle.Fill;
			editor.MouseUp += (s, e) => {
				if (e.Button == MouseButtons.Right) PopupMenu.ShowPopup(editor.PointToScreen(e.Location));
			};
			Controls.Add(editor);
		}
	}

	public class EditorForm : Form {
		readonly SyntaxEditor editor = new SyntaxEditor();
		public EditorForm(Quest.Toad.Db.Connection connection, string fileName, string text) {
			FileName = fileName;
			editor.Text = text;
			Controls.Add(new ConnectionPanelCtrl(editor) { Dock = DockStyle.Fill, Connection = connection });
			Text = ShortDisplayFileName;
		}
		public Control Editor { get { return editor; } }
		public string FileName { get; private set; }
		public bool IsModified { get; set; }
		public string SelectedDatabase { get; set; }
		public string ShortDisplayFileName { get { return FileName == "" ? "Untitled" : Path.GetFileName(FileName); } }

		// Saves to the file the document came from; a new document has none and stays modified.
		public void DoFileSaveEx() {
			if (FileName == "") return;
			File.WriteAllText(FileName, editor.Text);
			IsModified = false;
		}
	}
}

namespace Quest.Toad.Gui {
	public class MainForm : Form {
		readonly Quest.Toad.Db.Connection connection;
		Quest.Toad.Editor.EditorForm active;

		public MainForm(Quest.Toad.Db.Connection connection) {
			this.connection = connection;
			Documents = new ArrayList();
			IsMdiContainer = true;
			MenuBar = new Bar();
			foreach (string name in new[] { "File", "Edit", "Search", "Editor", "Session", "Database", "Tools", "Window", "Help" })
				MenuBar.AddItem(new BarSubItem { Caption = name });
			BarButtonItem newEditor = new BarButtonItem { Caption = "New Editor" };
			newEditor.ItemClick += bbNewEditor_ItemClick;
			((BarSubItem)MenuBar.ItemLinks[0].Item).AddItem(newEditor);
			MainMenuStrip = MenuBar.Strip;
			Controls.Add(MenuBar.Strip);
			Quest.Toad.Util.Global.mainForm = this;
		}

		public Bar MenuBar { get; private set; }
		public IList Documents { get; private set; }

		public object ActiveDocument {
			get { return active; }
			set { active = (Quest.Toad.Editor.EditorForm)value; active.Activate(); }
		}

		// Opens a file in a new editor; a name that is no file throws, as File.ReadAllText does.
		public void OpenFile(string fileName) { AddEditor(fileName, File.ReadAllText(fileName)); }

		private void bbNewEditor_ItemClick(object sender, ItemClickEventArgs e) { AddEditor("", ""); }

		void AddEditor(string fileName, string text) {
			Quest.Toad.Editor.EditorForm form = new Quest.Toad.Editor.EditorForm(connection, fileName, text);
			form.MdiParent = this;
			form.Activated += (s, e) => active = form;
			form.FormClosed += (s, e) => { Documents.Remove(form); if (active == form) active = null; };
			Documents.Add(form);
			form.Show();
			active = form;
		}
	}
}
