/*
 * Wraps one host editor form behind IsaDocument and reads and writes the form's members by name
 * through the REF helpers. The constructor keeps the form, and the main form used for activation,
 * only when the form's runtime type name matches the expected editor form type. Otherwise docForm
 * stays null, and each method returns its default (empty string, 0, or true for saved) or does
 * nothing.
 */
using System.Windows.Forms;
using System.Reflection;
using SytaFen.Utils;

namespace SytaFen.Ase
{
    public class ToadDocument : IsaDocument
    {
        object docForm;
        object mainForm;

        PropertyInfo _FileName;
        PropertyInfo _Editor;
        PropertyInfo _IsModified;
        PropertyInfo _Text;
        PropertyInfo _ShortDisplayFileName;
        PropertyInfo _ActiveDocument;
        MethodInfo _DoFileSaveEx;
        MethodInfo _Close;
        public ToadDocument(object aDocForm, object aMainForm)
        {
            if (aDocForm != null && aDocForm.GetType().ToString() == "Quest.Toad.Editor.EditorForm")
            {
                docForm = aDocForm;
                mainForm = aMainForm;
            }
        }

        /// <summary>
        /// Returns the form's FileName; a document with no file name gets a placeholder built from
        /// the editor handle, so handle 1234 gives ~1234.sql.
        /// </summary>
        public string GetFileName()
        {
            if (docForm != null)
            {
                object o = REF.GetProp(docForm, "FileName", ref _FileName);
                if (o != null && (string)o != "") return (string)o;
                else return "~" + GetHandle().ToString() + ".sql";
            }
            return "";
        }

        /// <summary>
        /// Always empty; the caption is not read from the form.
        /// </summary>
        public string GetCaption()
        {
            return "";
        }

        /// <summary>
        /// The handle comes from the Editor control's window, not the form's, cast to int; the
        /// result is 0 when there is no form or no editor.
        /// </summary>
        public int GetHandle()
        {
            if (docForm != null)
            {
                object o = REF.GetProp(docForm, "Editor", ref _Editor);
                if (o != null) return (int)((Control)o).Handle;
            }
            return 0;
        }

        /// <summary>
        /// Inverts IsModified; a missing form or a missing flag reads as saved.
        /// </summary>
        public bool GetSaved()
        {
            if (docForm != null)
            {
                object o = REF.GetProp(docForm, "IsModified", ref _IsModified);
                if (o != null) return !(bool)o;
            }
            return true;
        }

        /// <summary>
        /// Sets the editor text, then marks the form modified, so GetSaved reports false
        /// afterwards.
        /// </summary>
        public void SetText(string text)
        {
            if (docForm != null)
            {
                object o = REF.GetProp(docForm, "Editor", ref _Editor);
                if (o != null)
                {
                    REF.SetProp(o, "Text", ref _Text, text);
                    REF.SetProp(docForm, "IsModified", ref _IsModified, true);
                }
            }
        }

        public string GetName()
        {
            if (docForm != null)
            {
                object o = REF.GetProp(docForm, "ShortDisplayFileName", ref _ShortDisplayFileName);
                if (o != null) return (string)o;
            }
            return "";
        }

        public void SetName(string name)
        {
        }

        /// <summary>
        /// Activation assigns this form to the main form's ActiveDocument property.
        /// </summary>
        public void Activate()
        {
            if (docForm != null)
            {
                REF.SetProp(mainForm, "ActiveDocument", ref _ActiveDocument, docForm);
            }
        }

        public void Save()
        {
            if (docForm != null)
            {
                REF.CallMethod(docForm, "DoFileSaveEx", ref _DoFileSaveEx, null);
            }
        }

        /// <summary>
        /// IsModified is cleared before Close, so Close is invoked on a form marked unmodified.
        /// </summary>
        public void Close()
        {
            if (docForm != null)
            {
                REF.SetProp(docForm, "IsModified", ref _IsModified, false);
                REF.CallMethod(docForm, "Close", ref _Close, null);
            }
        }

        /// <summary>
        /// Reads the editor's Text, and a failure in that read returns an empty string instead of
        /// throwing; _Text is shared with SetText because both act on the editor object.
        /// </summary>
        public string GetText()
        {
            if (docForm != null)
            {
                object o = REF.GetProp(docForm, "Editor", ref _Editor);
                if (o != null)
                {
                    try
                    {
                        return (string)REF.GetProp(o, "Text", ref _Text);
                    }
                    catch
                    {
                    }
                }
            }
            return "";
        }
    }
}
