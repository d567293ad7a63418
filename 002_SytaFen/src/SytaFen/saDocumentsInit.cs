using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using EnvDTE;
using SytaFen.Utils;

namespace SytaFen
{
	public partial class saDocuments
	{
		/// <summary>
		/// Hooks the host's solution, document, shutdown and window events and registers this
		/// document manager with the native side (entry code 0).
		/// </summary>
		public saDocuments(DTE _dte)
		{
			dte = _dte;
			try
			{
				_solnEvents = dte.Events.SolutionEvents;
				_solnEvents.QueryCloseSolution += new _dispSolutionEvents_QueryCloseSolutionEventHandler(_solnEvents_QueryCloseSolution);

				_docEvents = dte.Events.get_DocumentEvents(null);
				_docEvents.DocumentSaved += new _dispDocumentEvents_DocumentSavedEventHandler(_docEvents_DocumentSaved);

				dte.Events.DTEEvents.OnBeginShutdown += new _dispDTEEvents_OnBeginShutdownEventHandler(DTEEvents_OnBeginShutdown);

				_winEvents = dte.Events.get_WindowEvents(null);
				_winEvents.WindowActivated += new _dispWindowEvents_WindowActivatedEventHandler(WindowEvents_WindowActivated);
				_winEvents.WindowClosing += new _dispWindowEvents_WindowClosingEventHandler(_winEvents_WindowClosing);
				_winEvents.WindowCreated += new _dispWindowEvents_WindowCreatedEventHandler(_winEvents_WindowCreated);

				EditorWindows = new Dictionary<Document, object>();

				// The native side takes its own reference; this one is released right after.
				IntPtr unk = Marshal.GetIUnknownForObject(this);
				SA_DLL.DocumentManagerEntry(IntPtr.Zero, unk);
				Marshal.Release(unk);

				resumeTimer = new Timer();
				resumeTimer.Interval = 1000;
				resumeTimer.Enabled = true;
				resumeTimer.Tick += new EventHandler(resumeTimer_Tick);
			}
			catch (Exception ex)
			{
				SA_DLL.LogError(ex, "Document manager activation failed.", "");
			}
		}
	}
}
