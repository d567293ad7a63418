/*
 * Wraps the document windows of a host application's main form for native callers, entirely
 * through reflection. ToadDocumentManager.Init binds to the main form by handle and hands out its
 * own IUnknown pointer. Its IsaDocuments methods then open, create or list documents, wrapping
 * each one in a ToadDocument. ToadDocument accepts only an editor form of the expected runtime
 * type; for anything else, each method returns an empty or default value or does nothing.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using SytaFen.Utils;

namespace SytaFen.Ase {
  public class ToadDocument: IsaDocument {
   /// <summary>
   /// mainForm is used only by Activate, which assigns docForm to the main form's ActiveDocument.
   /// </summary>
   private object docForm = null, mainForm;
   private PropertyInfo _FileName;
   private PropertyInfo _Editor;
   private PropertyInfo _IsModified;
   private PropertyInfo _Text;
   private PropertyInfo _ShortDisplayFileName;
   private PropertyInfo _ActiveDocument;
   private MethodInfo _DoFileSaveEx;
   private MethodInfo _Close;

   public ToadDocument(object aDocForm, object aMainForm) {
    // A null or mismatched form leaves docForm null, and every method checks for that first.
    if (aDocForm != null && aDocForm.GetType().ToString() == "Quest.Toad.Editor.EditorForm") {
     docForm = aDocForm;  mainForm = aMainForm;
    }
   }

   //Document interface
   public string GetFileName () {
    if (docForm != null) {
     object fn = REF.GetProp(docForm, "FileName", ref _FileName);
     if (fn != null && (string) fn != "") { return (string) fn; }
     // A form without a file name gets a generated name built from its editor's handle. Handle
     // 1234 gives "~1234.sql", and with no editor the handle part is 0.
     return "~" + GetHandle().ToString() + ".sql";
    }
    return "";
   }
   public string GetCaption() { return ""; }
   public int GetHandle() {
    if (docForm != null) {
     object editor = REF.GetProp(docForm, "Editor", ref _Editor);
     // The native handle is narrowed to int to fit the interface's int return type.
     if (editor != null) { return (int) ((Control) editor).Handle; }
    }
    return 0;
   }
   public bool GetSaved() {
    if (docForm != null) {
     object modf = REF.GetProp(docForm, "IsModified", ref _IsModified);
     // Inverts IsModified. When the flag cannot be read, the document counts as saved.
     if (modf != null) { return ! ((bool) modf); }
    }
    return true;
   }
   public void SetText(string text) {
    if (docForm != null) {
     object editor = REF.GetProp(docForm, "Editor", ref _Editor);
     if (editor != null) {
      REF.SetProp(editor, "Text", ref _Text, text);
      // After the editor text is replaced, the form is flagged as modified, so GetSaved reports
      // false.
      REF.SetProp(docForm, "IsModified", ref _IsModified, true);
     }
    }
   }
   public string GetName () {
    if (docForm != null) {
     object name = REF.GetProp(docForm, "ShortDisplayFileName", ref _ShortDisplayFileName);
     if (name != null) { return (string) name; }
    }
    return "";
   }
   public void SetName(string name) {}
   public void Activate () {
    if (docForm != null) {
     REF.SetProp(mainForm, "ActiveDocument", ref _ActiveDocument, docForm);
    }
   }
   public void Save () {
    if (docForm != null) { REF.CallMethod(docForm, "DoFileSaveEx", ref _DoFileSaveEx, null); }
   }
   public void Close () {
    if (docForm != null) {
     // The modified flag is reset before Close is invoked, so the form closes while reporting no
     // unsaved changes.
     REF.SetProp(docForm, "IsModified", ref _IsModified, false);
     REF.CallMethod(docForm, "Close", ref _Close, null);
    }
   }

   //custom functions
   public string GetText () {
    if (docForm != null) {
     object editor = REF.GetProp(docForm, "Editor", ref _Editor);
     if (editor != null) {
      // Any failure while reading the text yields an empty string.
      try { return (string) REF.GetProp(editor, "Text", ref _Text); }
      catch {}
     }
    }
    return "";
   }
  }//Class ToadDocument

  [ClassInterface(ClassInterfaceType.None)]
  [Guid("4E71845B-1D33-4223-A929-56ECE4913E08")]
  public class ToadDocumentManager: IsaDocumentManager, IsaDocuments {
   /// <summary>
   /// Holds the IUnknown pointer that Init hands out.
   /// </summary>
   IntPtr pSelfIntf = IntPtr.Zero;

   public ToadDocumentManager() {}

   private object mainForm = null;
   private IList docList = null;
   private PropertyInfo _Documents;

   /// <summary>
   /// Succeeds only for a main form whose runtime type name matches. The Documents list is read
   /// once here and backs GetCount and GetItem.
   /// </summary>
   public IntPtr Init(IntPtr mainWnd) {
    mainForm = Control.FromHandle(mainWnd);
    if (mainForm != null && mainForm.GetType().ToString() == "Quest.Toad.Gui.MainForm") {
     docList = (IList) REF.GetProp(mainForm, "Documents", ref _Documents);
     // The returned IUnknown holds a reference, which the caller owns and releases.
     pSelfIntf = Marshal.GetIUnknownForObject(this);
     return pSelfIntf;
    }
    // A failed Init clears mainForm, so OpenFile afterwards returns null.
    mainForm = null;
    return IntPtr.Zero;
   }

   MethodInfo _OpenFile, _NewEditorClick;
   PropertyInfo _ActiveDocument;
   /// <summary>
   /// Invokes the main form's public OpenFile(string), then reads ActiveDocument as the result.
   /// Exceptions from either step are swallowed.
   /// </summary>
   private IsaDocument OpenFile (string fileName) {
    object doc = null;
    //If someone overrided MainForm class ...
    if (mainForm != null) {
     try {
      if (_OpenFile == null) { _OpenFile = mainForm.GetType().GetMethod
       ("OpenFile", new Type [] { typeof(string) } ); }
      if (_OpenFile != null) {
       _OpenFile.Invoke(mainForm, new object [] {fileName});
       //...open the file ourselves (beta Toad releases have such errors)
       doc = REF.GetProp(mainForm, "ActiveDocument", ref _ActiveDocument);
      }
     }
     catch {}
     //On the first attempt this exception is for  Toad build 9.6.0.16. On
     //the next following a document IS opened, but OpenFile function does
     //not return it. A named file that failed to open gets no blank editor.
     if (doc == null && fileName == "") {
      // Only an empty file name, which NewDocument passes, falls back to the non-public new-editor
      // click handler. It is invoked with two null arguments, and ActiveDocument is read again
      // afterwards.
      try {
       if (_NewEditorClick == null) { _NewEditorClick = mainForm.GetType().GetMethod
        ("bbNewEditor_ItemClick", BindingFlags.NonPublic | BindingFlags.Instance); }
       if (_NewEditorClick != null) {
        _NewEditorClick.Invoke(mainForm, new object []{null, null});
        doc = REF.GetProp(mainForm, "ActiveDocument", ref _ActiveDocument);
       }
      }
      catch {}
     }
    }
    // Returns null when neither route produced a document.
    return doc == null? null: new ToadDocument(doc, mainForm);
   }

   //IsaDocuments interface
   public IsaDocument OpenDocument (string FileName) { return OpenFile (FileName); }
   public IsaDocument NewDocument () { return OpenFile (""); }
   public int GetCount () { return docList == null? 0: docList.Count; }
   /// <summary>
   /// index is 1-based, so GetItem(1) wraps docList[0]. Each call builds a new wrapper, so repeated
   /// calls for one form return distinct objects.
   /// </summary>
   public IsaDocument GetItem(int index) { return new ToadDocument(docList[index-1], mainForm); }
  }
}
