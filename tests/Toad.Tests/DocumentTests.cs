/*
 * Tests the document list that ToadDocumentManager.Init hands back as a COM IUnknown pointer for
 * Toad's main window. The host starts with query.sql open, and documents are opened, created,
 * edited, saved, activated and closed through that list.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using SytaFen.Ase;
using Xunit;

namespace Toad.Tests {
	public class DocumentTests : ToadTest {
		/// <summary>
		/// The runtime wrapper keeps its own reference to the object, so the raw pointer Init
		/// returned is released in finally.
		/// </summary>
		IsaDocuments Init() {
			IntPtr unk = new ToadDocumentManager().Init(Toad.Main.Handle);
			try { return (IsaDocuments)Marshal.GetObjectForIUnknown(unk); }
			finally { Marshal.Release(unk); }
		}

		[Fact]
		public void Documents_AreListedOpenedAndCreated() {
			// Init on the editor window, rather than the main window, gives a zero pointer.
			Assert.Equal(IntPtr.Zero, new ToadDocumentManager().Init(Toad.EditorWnd));
			IsaDocuments docs = Init();
			string other = Path.Combine(Dir, "other.sql");
			File.WriteAllText(other, "SELECT 2");
			Assert.Equal("SELECT 2", docs.OpenDocument(other).GetText());
			// A file Toad fails to open gives no document (and no blank editor in its place).
			Assert.Null(docs.OpenDocument(Path.Combine(Dir, "missing.sql")));
			IsaDocument created = docs.NewDocument();
			// The count is 3: query.sql, other.sql and the new document; the missing file added
			// nothing.
			Assert.Equal(3, docs.GetCount());
			Assert.Equal("~" + created.GetHandle() + ".sql", created.GetFileName());
		}

		[Fact]
		public void Document_IsEditedSavedActivatedAndClosed() {
			IsaDocuments docs = Init();
			// GetItem(1) is the query.sql the host opened; items count from 1.
			IsaDocument doc = docs.GetItem(1);
			docs.NewDocument();
			Assert.Equal("query.sql", doc.GetName());
			doc.SetText("SELECT 1");
			Assert.False(doc.GetSaved());
			doc.Save();
			Assert.True(doc.GetSaved());
			Assert.Equal("SELECT 1", File.ReadAllText(Toad.SqlFile));
			doc.Activate();
			Assert.Equal(doc.GetHandle(), (int)Toad.EditorWnd);
			doc.Close();
			// Count 1: there was one document, NewDocument made two, and closing doc leaves the
			// new one.
			Assert.Equal(1, docs.GetCount());
		}
	}
}
