using System;
using System.Reflection;

using EnvDTE;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell;
using Microsoft.Win32;
using Microsoft.VisualStudio.Shell.Interop;

using System.Windows.Forms;
using SytaFen.Utils;

namespace SytaFen
{
	/// <summary>
	/// Holds the host's automation object and starts the add-in once per process. Every member is
	/// static, so all callers share one state.
	/// </summary>
	public sealed class DTEManager
	{
		public static DTE dte = null;

		public static void FindDTEService(bool noError)
		{
			if (dte != null)
				return;

			try
			{
				// If the package service is not reachable, the running automation object is looked
				// up through its registered ProgID instead.
				dte = (DTE)Package.GetGlobalService(typeof(SDTE));
			}
			catch //fallback
			{
				// No such object running leaves dte null, and Initialize answers false.
				try
				{
					dte = (DTE)Marshal.GetActiveObject("VisualStudio.DTE.10.0");
				}
				catch
				{
				}
			}

			// SSMS_IDE.Init starts the services (hook, Object Explorer add-in, documents) and keeps
			// the DTE for the menus and grid commands.
			SSMS_IDE.Init(dte);
		}
	}
}
