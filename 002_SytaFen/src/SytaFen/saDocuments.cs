/*
 * Implements the document collection over the DTE's Documents and tracks editor state from IDE
 * window events. Window activation records the active document, maps it to the current SSMS editor
 * object in EditorWindows and raises ActiveDocumentChanged. Creating or closing a window drops
 * that mapping and raises DocumentResultsChanged. Solution-close, save and timer events forward
 * numeric codes to the native DocumentManagerEntry.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using EnvDTE;
using EnvDTE80;
using System.IO;
using System.Windows.Forms;
using SytaFen.Utils;

namespace SytaFen
{
	[Guid("D3883440-9B64-49A1-B455-AAE95805CA57")]
	public partial class saDocuments : IsaDocuments
	{
		private DTE dte;
		private SolutionEvents _solnEvents;
		private DocumentEvents _docEvents;
		private WindowEvents _winEvents;
		private Timer resumeTimer;

		/// <summary>
		/// Holds the SSMS editor object per document. An entry is added the first time its window
		/// is activated while an editor is found, and removed when a window for that document is
		/// created or closes.
		/// </summary>
		public Dictionary<Document, object> EditorWindows;

		public Document ActiveDocument;

		private void _winEvents_WindowCreated(Window Window)
		{
			if (Window.Document != null)
				EditorWindows.Remove(Window.Document);

			SSMS_IDE.OnDocumentResultsChanged();
		}

		private void _winEvents_WindowClosing(Window Window)
		{
			if (Window.Document != null)
				EditorWindows.Remove(Window.Document);

			SSMS_IDE.OnDocumentResultsChanged();
		}

		private void WindowEvents_WindowActivated(Window GotFocus, Window LostFocus)
		{
			if (GotFocus.Document != null)
			{
				ActiveDocument = GotFocus.Document;

				object editor = SSMS_IDE.CurrentEditor();
				if (editor != null)
				{
					if (!EditorWindows.ContainsKey(GotFocus.Document))
						EditorWindows.Add(GotFocus.Document, editor);

					SSMS_IDE.OnActiveDocumentChanged();
				}
			}
		}		

		private void DTEEvents_OnBeginShutdown()
		{
			resumeTimer.Enabled = false;

			WIN.SADebugLog("DTEEvents_OnBeginShutdown()");
		}

		/// <summary>
		/// Cancels closing the solution when the native call with code 1 returns 1.
		/// </summary>
		private void _solnEvents_QueryCloseSolution(ref bool fCancel)
		{
			fCancel = (Utils.SA_DLL.DocumentManagerEntry(new IntPtr(1), new IntPtr(1)) == 1);
		}

		/// <summary>
		/// Does nothing while SytaFenPrefs.dll is loaded in the process; otherwise it registers
		/// this collection with native code again under code 4.
		/// </summary>
		private void resumeTimer_Tick(object sender, EventArgs e)
		{
			// Disabled during disabled command
			if (WIN.GetModuleHandle("SytaFenPrefs.dll") == IntPtr.Zero)
			{
				WIN.SADebugLog("Resume document manager");

				// KB946854 hotfix makes registered objects in open XML documents appear
				// and disappear some seconds after opening. We unregistered and then later
				// reregister to solve this
				IntPtr unk = Marshal.GetIUnknownForObject(this);
				Utils.SA_DLL.DocumentManagerEntry(new IntPtr(4), unk);
				Marshal.Release(unk);
			}
		}

		/// <summary>
		/// Finds the saved document's 1-based position in dte.Documents and sends it with code 2. A
		/// document that matches no entry sends nothing.
		/// </summary>
		void _docEvents_DocumentSaved(Document Document)
		{
			for (int i = 1; i <= dte.Documents.Count; i++)
			{
				if (Document == dte.Documents.Item(i))
				{
                    Utils.SA_DLL.DocumentManagerEntry(new IntPtr(2), new IntPtr(i));
					return;
				}
			}
		}

		public IsaDocument OpenDocument(string FileName)
		{
			Window win = dte.ItemOperations.OpenFile(FileName, Constants.vsViewKindPrimary);
			if (win != null && win.Document != null)
				return new saDocument(win.Document);
			else
				return null;
		}

		/// <summary>
		/// Tries an SSMS blank script first and returns the then-active document, then a
		/// "General\Sql File" new file, then a plain text file, returning null when all three fail.
		/// </summary>
		public IsaDocument NewDocument()
		{
            try
            {
                SSMS_IDE.NewEditor();
                return new saDocument(dte.ActiveDocument);
            }
            catch
            {
            }

			try
			{
				Window win = dte.ItemOperations.NewFile("General\\Sql File", "", Constants.vsViewKindPrimary);
				if (win != null)
					return new saDocument(win.Document);
			}
			catch
			{
			}

			try
			{
				Window win = dte.ItemOperations.NewFile("General\\Text File", "", Constants.vsViewKindPrimary);
				if (win != null)
					return new saDocument(win.Document);
			}
			catch 
			{		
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
				return 0;
			}
		}

		/// <summary>
		/// The index goes straight to dte.Documents.Item; any error yields null.
		/// </summary>
		public IsaDocument GetItem(int index)
		{
			try
			{
				return new saDocument(dte.Documents.Item(index));
			}
			catch
			{
				return null;
			}
		}
	}
}
