/*
 * Exposes the host's open editor documents to COM callers through IsaDocumentManager and
 * IsaDocuments. Init must run first: it binds to the main form behind the given window, fetches
 * its Documents list and returns this object's IUnknown pointer. Opening, creating and indexing
 * documents then go through that main form by reflection, and each resulting form is wrapped in a
 * ToadDocument.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Collections;
using System.Reflection;
using SytaFen.Utils;

namespace SytaFen.Ase
{
    [Guid("4E71845B-1D33-4223-A929-56ECE4913E08")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ToadDocumentManager : IsaDocumentManager, IsaDocuments
    {
        object mainForm;
        IList docList;
        IntPtr pSelfIntf = IntPtr.Zero;

        PropertyInfo _Documents;
        MethodInfo _OpenFile;
        MethodInfo _NewEditorClick;
        PropertyInfo _ActiveDocument;

        public ToadDocumentManager()
        {
        }

        /// <summary>
        /// Accepts the window only when its control's runtime type name is the expected main form
        /// type; any other window clears mainForm and returns IntPtr.Zero, after which OpenFile
        /// returns null, while docList keeps whatever an earlier successful Init set.
        /// </summary>
        public IntPtr Init(IntPtr mainWnd)
        {
            mainForm = Control.FromHandle(mainWnd);
            if (mainForm != null && mainForm.GetType().ToString() == "Quest.Toad.Gui.MainForm")
            {
                docList = (IList)REF.GetProp(mainForm, "Documents", ref _Documents);
                // The returned IUnknown holds a reference, which the caller owns and releases.
                pSelfIntf = Marshal.GetIUnknownForObject(this);
                return pSelfIntf;
            }
            mainForm = null;
            return IntPtr.Zero;
        }

        /// <summary>
        /// Calls the main form's public OpenFile(string) and takes whatever ActiveDocument is
        /// afterwards as the result; the MethodInfo is looked up once. Exceptions are swallowed, so
        /// a failure shows up only as a null return.
        /// </summary>
        IsaDocument OpenFile(string fileName)
        {
            object doc = null;
            if (mainForm != null)
            {
                try
                {
                    if (_OpenFile == null)
                    {
                        _OpenFile = mainForm.GetType().GetMethod("OpenFile", new Type[] { typeof(string) });
                    }
                    if (_OpenFile != null)
                    {
                        _OpenFile.Invoke(mainForm, new object[] { fileName });
                        doc = REF.GetProp(mainForm, "ActiveDocument", ref _ActiveDocument);
                    }
                }
                catch
                {
                }
                // Fallback: invokes the main form's own "new editor" click handler with null
                // arguments, then takes the active document. A named file that failed to open
                // gets no blank editor.
                if (doc == null && fileName == "")
                {
                    try
                    {
                        if (_NewEditorClick == null)
                        {
                            _NewEditorClick = mainForm.GetType().GetMethod("bbNewEditor_ItemClick", BindingFlags.NonPublic | BindingFlags.Instance);
                        }
                        if (_NewEditorClick != null)
                        {
                            _NewEditorClick.Invoke(mainForm, new object[2]);
                            doc = REF.GetProp(mainForm, "ActiveDocument", ref _ActiveDocument);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            // A non-null form is wrapped even when it is not the expected editor type, and such a
            // wrapper has a null docForm.
            if (doc != null) return new ToadDocument(doc, mainForm);
            return null;
        }

        public IsaDocument OpenDocument(string FileName)
        {
            return OpenFile(FileName);
        }

        /// <summary>
        /// The empty name goes through OpenFile(string) first and, if no active document results,
        /// enables the blank-editor fallback.
        /// </summary>
        public IsaDocument NewDocument()
        {
            return OpenFile("");
        }

        /// <summary>
        /// 0 until Init has found the Documents list.
        /// </summary>
        public int GetCount()
        {
            if (docList == null) return 0;
            return docList.Count;
        }

        /// <summary>
        /// index is 1-based, so index 1 reads docList[0]; each call builds a new wrapper, so two
        /// calls for the same index return different objects.
        /// </summary>
        public IsaDocument GetItem(int index)
        {
            return new ToadDocument(docList[index - 1], mainForm);
        }
    }
}
