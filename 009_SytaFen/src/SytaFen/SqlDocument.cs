/*
 * Wraps Visual Studio automation documents in COM-visible objects so outside callers can open,
 * create, list, edit and save editor documents. saDocuments holds the DTE object and returns a new
 * saDocument wrapper on every call, each wrapping one EnvDTE.Document, with no caching. Its
 * solution-closing and document-saved handlers forward to the native DocumentManagerEntry export,
 * passing the saved document's position in the DTE collection.
 */
using System;
using EnvDTE;
using Microsoft.SqlServer.Management.UI.VSIntegration;
using Microsoft.SqlServer.Management.UI.VSIntegration.Editors;
using System.Runtime.InteropServices;//for DllImport
using System.Windows.Forms;

namespace SytaFen
{
    [Guid("34F4A903-4C4F-4D83-8FEB-B685B0F82EC8")]
    public class saDocument : IsaDocument
    {
        private EnvDTE.Document doc;

        public saDocument(EnvDTE.Document _doc)
        {
            doc = _doc;
        }

        public string GetFileName() { return doc.FullName; }
        public string GetCaption() { return doc.ActiveWindow.Caption; }
        public Int32 GetHandle() { return 0; }

        public bool GetSaved() { return doc.Saved; }

        public void SetText(string text)
        {
            // The cast works only when the document's automation object is a TextDocument.
            TextDocument textDocument = (TextDocument)doc.Object("");
            // Selecting everything and deleting it empties the buffer first, so the insert
            // replaces the content rather than appending to it; a null text leaves the document
            // empty.
            textDocument.Selection.SelectAll();
            textDocument.Selection.Delete(1);
            if (text != null) textDocument.EndPoint.CreateEditPoint().Insert(text);
        }

        public string GetName() { return doc.ProjectItem.Name; }
        public void SetName(string name) { }
        public void Activate() { doc.Activate(); }
        public void Save() { doc.Save(""); }

    }

	[Guid("D3883440-9B64-49A1-B455-AAE95805CA57")]
	public class saDocuments : IsaDocuments
	{
		private _DTE dte;
		private SolutionEvents _solnEvents;
        private DocumentEvents _docEvents;

		[DllImport("SytaFenPrefs.dll", SetLastError = true)]
		static extern private void DocumentManagerEntry(Int32 iCmd, Int32 lPar);

		private void _docEvents_DocumentSaved(Document Document)
		{
            // DTE's Documents collection is 1-based, hence the 1..Count range; if no entry
            // matches, nothing is sent.
            for (int i = 1; i <= dte.Documents.Count; i++)
            {
                if (Document == dte.Documents.Item(i))
				{
					DocumentManagerEntry(2, i);
                    break;
				}
            }
		}

        private void _solnEvents_BeforeClosing()
        {
            DocumentManagerEntry(1, 0);
        }

		public IsaDocument OpenDocument(string FileName)
		{
			EnvDTE.Window NewWindow;

			// "{00000000-0000-0000-0000-000000000000}" opens file with default tool.  You could specify the DLE guid to open it with DLE
			NewWindow = dte.ItemOperations.OpenFile(FileName, "{00000000-0000-0000-0000-000000000000}");

            // OpenFile can yield no window, or a window without a document; both cases return
            // null.
            if (NewWindow != null && NewWindow.Document != null)
                return new saDocument(NewWindow.Document);

            return null;
		}

        public IsaDocument NewDocument()
        {
            // The new script is expected to become the active document, which the next line then
            // wraps.
            ServiceCache.ScriptFactory.CreateNewBlankScript(ScriptType.Sql);
            return new saDocument(dte.ActiveDocument);
        }

        public int GetCount() { return dte.Documents.Count; }

        public IsaDocument GetItem(int index)
        {
            // The index goes straight to Documents.Item, so it is 1-based like the saved-event
            // loop above.
            return new saDocument(dte.Documents.Item(index));
        }

	}
}
