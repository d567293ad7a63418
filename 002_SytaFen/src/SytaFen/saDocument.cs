/*
 * Wraps one DTE Document behind the IsaDocument COM interface. Getters catch exceptions and return
 * an empty string, or true for the saved flag, so COM callers get a value instead of an error;
 * SetText, Activate and Close let errors propagate.
 */
using System;
using System.Runtime.InteropServices;
using EnvDTE;
using System.IO;
using System.Windows.Forms;

namespace SytaFen
{
	[Guid("34F4A903-4C4F-4D83-8FEB-B685B0F82EC8")]
	public class saDocument : IsaDocument
	{
		private Document doc;		

		public saDocument(Document _doc)
		{
			doc = _doc;
		}

		public string GetFileName()
		{
			try
			{
				if (doc.ProjectItem != null)
					return doc.FullName;
				else
					return "";
			}
			catch
			{
				return "";
			}
		}

		public string GetCaption()
		{
			try
			{
				if (doc.ActiveWindow != null)
					return doc.ActiveWindow.Caption;
				else
					return "";
			}
			catch
			{
				return "";
			}		
		}

		public IntPtr GetHandle()
		{
			return IntPtr.Zero;
		}

		public bool GetSaved()
		{
			try
			{
				return doc.Saved;
			}
			catch
			{
				return true;
			}
		}

		/// <summary>
		/// Replaces the whole text: selects all, deletes it, then inserts at the end point. A null
		/// text leaves the document empty.
		/// </summary>
		public void SetText(string text)
		{
			TextDocument txt = (TextDocument)doc.Object("");

			txt.Selection.SelectAll();
			txt.Selection.Delete(1);
			if( text != null)
				txt.EndPoint.CreateEditPoint().Insert(text);
		}

		public string GetName()
		{
			try
			{
				if (doc.ProjectItem != null)
                    return doc.ProjectItem.Name;
				else
					return "";
			}
			catch
			{
				return "";
			}
		}

		public void SetName(string name)
		{
		}

		public void Activate()
		{
			doc.Activate();
		}

		/// <summary>
		/// A file name starting with "~" opens a save dialog that proposes GetName() plus ".sql";
		/// cancelling returns without saving. Any other document is saved under its current name.
		/// Errors are reported through LogErrorW.
		/// </summary>
		public void Save()
		{
			string fileName = doc.FullName;

			try
			{
				if (Path.GetFileName(fileName).StartsWith("~"))
				{
					SaveFileDialog dlg = new SaveFileDialog();

					dlg.Filter = "SQL Files (*.sql)|*.sql|All Files|*.*";
                    dlg.FileName = GetName() + ".sql";

					if (dlg.ShowDialog() == DialogResult.OK)
						fileName = dlg.FileName;
					else
						return;

					doc.Save(fileName);
				}
				else
					doc.Save("");
			}
			catch (Exception ex)
			{
                Utils.SA_DLL.LogErrorW(ex.Message, 1);
			}
		}

		public void Close()
		{
			doc.Close(vsSaveChanges.vsSaveChangesNo);
		}

		public  string GetText()
		{
			try
			{
				TextDocument txt = (TextDocument)doc.Object("");

				return txt.StartPoint.CreateEditPoint().GetText(txt.EndPoint);
			}
			catch
			{
				return "";
			}
		}
	}
}
