/*
 * Tracks the host's documents and editor windows for SSMS_IDE, implements IsaDocuments, and hands
 * itself to SA_DLL. The constructor subscribes to solution, document, DTE and window events and
 * registers this object through SA_DLL.DocumentManagerEntry. It also starts a one-second timer
 * that re-registers the object while SytaFenPrefs.dll is not loaded. Window events keep
 * ActiveDocument and EditorWindows up to date; EditorWindows is the document-to-editor map that
 * GridColumns reads. They also tell SSMS_IDE when results or the active document change. Save and
 * close-solution events are forwarded to SA_DLL.DocumentManagerEntry.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using EnvDTE80;
using Microsoft.VisualStudio.Shell;
using SytaFen.Utils;
using EnvDTE;
using System.Windows.Forms.Design;
#pragma warning disable VSX1000,VSSDK008

namespace SytaFen
{
    [Guid("D3883440-9B64-49A1-B455-AAE95805CA57")]
    public class saDocuments : IsaDocuments
    {
        private DTE dte;
        /// <summary>
        /// The event source objects are kept in fields so they stay referenced while their handlers
        /// are attached.
        /// </summary>
        private SolutionEvents _solnEvents = null;
        private DocumentEvents _docEvents = null;
        private DTEEvents _dteEvents = null;
        private WindowEvents _winEvents = null;
        private System.Windows.Forms.Timer resumeTimer;

        /// <summary>
        /// Entries are added only on window activation, and a document's entry is dropped when a
        /// window for it is created or closes.
        /// </summary>
        public Dictionary<Document, Object> EditorWindows;
        public Document ActiveDocument;

        /// <summary>
        /// Template names that NewDocument tries in this order when no editor could be opened
        /// through SSMS_IDE.
        /// </summary>
        private readonly string[] SqlFileIDs = new string[] { "General\\Sql File", "Общие\\Файл SQL", "General\\Text File" };
        
        public saDocuments(DTE _dte)
        {
            dte = _dte;
            try
            {
                _solnEvents = dte.Events.SolutionEvents;
                _solnEvents.QueryCloseSolution += new _dispSolutionEvents_QueryCloseSolutionEventHandler(_solnEvents_QueryCloseSolution);

                _docEvents = dte.Events.get_DocumentEvents(null);
                _docEvents.DocumentSaved += new _dispDocumentEvents_DocumentSavedEventHandler(_docEvents_DocumentSaved);

                _dteEvents = dte.Events.DTEEvents;
                _dteEvents.OnBeginShutdown += new _dispDTEEvents_OnBeginShutdownEventHandler(DTEEvents_OnBeginShutdown);

                _winEvents = dte.Events.get_WindowEvents(null);
                _winEvents.WindowActivated += new _dispWindowEvents_WindowActivatedEventHandler(WindowEvents_WindowActivated);
                _winEvents.WindowClosing += new _dispWindowEvents_WindowClosingEventHandler(_winEvents_WindowClosing);
                _winEvents.WindowCreated += new _dispWindowEvents_WindowCreatedEventHandler(_winEvents_WindowCreated);

                EditorWindows = new Dictionary<Document, object>();

                // GetIUnknownForObject adds a reference, which is released right after the call.
                IntPtr objPtr = Marshal.GetIUnknownForObject(this);
                SA_DLL.DocumentManagerEntry(IntPtr.Zero, objPtr);
                Marshal.Release(objPtr);

                resumeTimer = new System.Windows.Forms.Timer();
                resumeTimer.Interval = 1000;
                resumeTimer.Enabled = true;
                resumeTimer.Tick += new EventHandler(resumeTimer_Tick);
            }
            catch (Exception ex)
            {
                // Any failure is logged and the later steps do not run, so EditorWindows or the
                // timer may stay null.
                SA_DLL.LogError(ex, "Document manager activation failed.", "");
            }
        }

        void _winEvents_WindowCreated(Window Window)
        {
            if (Window.Document != null)
            {
                // Dropping the entry lets the document be paired with an editor again on its next
                // activation; Remove on an absent key does nothing.
                EditorWindows.Remove(Window.Document);
            }

            SSMS_IDE.OnDocumentResultsChanged();
        }

        void _winEvents_WindowClosing(Window Window)
        { 
            if (Window.Document != null)
            {
                EditorWindows.Remove(Window.Document);
            }

            SSMS_IDE.OnDocumentResultsChanged();
        }

        void WindowEvents_WindowActivated(Window GotFocus, Window LostFocus)
        {
            if (GotFocus.Document != null)
            {
                ActiveDocument = GotFocus.Document;

                object ed = SSMS_IDE.CurrentEditor();
                if (ed != null)
                {
                    // The first editor recorded for a document is kept; later activations only
                    // update ActiveDocument and notify SSMS_IDE.
                    if (!EditorWindows.ContainsKey(GotFocus.Document))
                    {
                        EditorWindows.Add(GotFocus.Document, ed);
                    }

                    SSMS_IDE.OnActiveDocumentChanged();
                }
            }
        }

        private void DTEEvents_OnBeginShutdown()
        {
            // Stops the resume timer, so no re-registration happens during shutdown.
            resumeTimer.Enabled = false;
            WIN.SADebugLog("DTEEvents_OnBeginShutdown()");
        }

        private void _solnEvents_QueryCloseSolution(ref bool fCancel)
        {
            // The solution close is cancelled exactly when the call returns 1.
            fCancel = SA_DLL.DocumentManagerEntry(new IntPtr(1), new IntPtr(1)) == 1;
        }

        /// <summary>
        /// Once a second, while SytaFenPrefs.dll is not loaded, the helper is handed this object
        /// again.
        /// </summary>
        void resumeTimer_Tick(object sender, EventArgs e)
        {
            IntPtr hmod = WIN.GetModuleHandle("SytaFenPrefs.dll");

            if (hmod == IntPtr.Zero)
            {
                WIN.SADebugLog("Resume document manager");

                IntPtr objPtr = Marshal.GetIUnknownForObject(this);
                SA_DLL.DocumentManagerEntry(new IntPtr(4), objPtr);
                Marshal.Release(objPtr);
            }
        }

        void _docEvents_DocumentSaved(Document Document)
        {
            // Finds the saved document's 1-based position in dte.Documents and passes it as the
            // second argument; if the document is not found, nothing is sent.
            for (int i = 1; i <= dte.Documents.Count; i++)
            {
                if (Document == dte.Documents.Item(i))
                {
                    SA_DLL.DocumentManagerEntry(new IntPtr(2), new IntPtr(i));
                    return;
                }
            }
        }

        public IsaDocument OpenDocument(string FileName)
        {
            // Returns null when no window or no document comes back.
            Window w = dte.ItemOperations.OpenFile(FileName, EnvDTE.Constants.vsViewKindPrimary);
            if (w != null && w.Document != null)
            {
                return new saDocument(w.Document);
            }

            return null;
        }

        public IsaDocument NewDocument()
        {
            // Opening an editor through SSMS_IDE is tried first; if it can't or throws, the
            // templates are tried in turn.
            try
            {
                if (SSMS_IDE.NewEditor() != null || SSMS_IDE.EditorsScriptType != null)
                    return new saDocument(dte.ActiveDocument);
            }
            catch
            { }

            // The first template whose NewFile returns a window wins; a template that throws is
            // skipped, and null means all of them failed.
            foreach (string id in SqlFileIDs)
            { 
                try
                {
                    Window w = dte.ItemOperations.NewFile(id, "", EnvDTE.Constants.vsViewKindPrimary);
                    if (w != null)
                    {
                        return new saDocument(w.Document);
                    }
                }
                catch
                { }
            }

            return null;
        }

        public int GetCount()
        {
            try 
            {
                return dte.Documents.Count;
            }
            catch
            {
                // Returns 0 when the collection can't be read.
                return 0;
            }
        }

        public IsaDocument GetItem(int index)
        {
            try
            {
                // The index is 1-based, as in dte.Documents; an index that fails yields null.
                return new saDocument(dte.Documents.Item(index));
            }
            catch
            {
                return null;
            }
        }
    }
}
