/*
 * Wraps one EnvDTE document behind IsaDocument, exposing its name, caption, text and saved state
 * and letting callers activate, save or close it. Most getters catch any exception and return an
 * empty string, or true for GetSaved, so callers get a neutral value instead of an error.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell;
using EnvDTE80;
using EnvDTE;
using System.IO;
using SytaFen.Utils;

namespace SytaFen
{
    [Guid("34F4A903-4C4F-4D83-8FEB-B685B0F82EC8")]
    public class saDocument : IsaDocument
    {
        Document doc;

        public saDocument(Document _doc)
        {
            doc = _doc;
        }

        public string GetFileName()
        {
            try
            {
                // A document with no project item reports no file name, even if it has a full
                // path.
                if (doc.ProjectItem != null)
                {
                    return doc.FullName;
                }
            }
            catch
            { }

            return "";
        }

        public string GetCaption()
        {
            try
            {
                if (doc.ActiveWindow != null)
                {
                    return doc.ActiveWindow.Caption;
                }
            }
            catch
            { }

            return "";
        }

        public IntPtr GetHandle()
        {
            // No window handle is supplied; callers always get IntPtr.Zero.
            return IntPtr.Zero;
        }

        public bool GetSaved()
        {
            try 
            {
                return doc.Saved;
           }
            catch 
            { }

            // When the saved state can't be read, the document is treated as saved.
            return true;
        }

        public void SetText(string text)
        {
            // Replaces the whole text: select all, delete the selection, then insert at the end
            // point. A null text just empties the document.
            TextDocument td = (TextDocument)doc.Object("");
            if (td != null)
            {
                td.Selection.SelectAll();
                td.Selection.Delete(1);
                if (text != null)
                {
                    td.EndPoint.CreateEditPoint().Insert(text);
                }
            }
        }

        public string GetName()
        {
            try
            {
                if (doc.ProjectItem != null)
                {
                    return doc.ProjectItem.Name;
                }
            }
            catch
            { }

            return "";
        }

        public void SetName(string name)
        {
        }

        public void Activate()
        {
            doc.Activate();
        }

        public void Save()
        {
            string fileName = doc.FullName;
            try
            {
                // A file name starting with "~", e.g. "~tmp1.sql", makes the user pick a path,
                // with GetName() plus ".sql" offered. Cancelling leaves the document unsaved;
                // otherwise it is saved under the chosen name.
                if (Path.GetFileName(fileName).StartsWith("~"))
                {
                    System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
                    sfd.Filter = "SQL Files (*.sql)|*.sql|All Files|*.*";
                    sfd.FileName = GetName() + ".sql";
                    if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        fileName = sfd.FileName;
                    }
                    else
                    {
                        return;
                    }

                    doc.Save(fileName);
                }
                else
                {
                    doc.Save("");
                }
            }
            catch (Exception ex)
            {
                // Save failures, including failures of the dialog, are logged rather than thrown.
                SA_DLL.LogErrorW(ex.Message, 1);
            }
        }

        public void Close()
        {
            // Closes without saving, so unsaved changes are discarded.
            doc.Close(vsSaveChanges.vsSaveChangesNo);
        }

        public string GetText()
        {
            try
            {
                TextDocument td = (TextDocument)doc.Object("");
                return td.StartPoint.CreateEditPoint().GetText(td.EndPoint);
            }
            catch
            {
                return "";
            }
        }
    }
}
