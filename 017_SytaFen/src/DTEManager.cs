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
		private static object DocMng = null;
		private static bool SAServicesStarted = false;

		public static void StartSAServices(bool noError)
		{
			if (SAServicesStarted || dte == null)
				return;

			// The flag is set before any work is tried, so a failed or refused start is never
			// retried in this process.
			SAServicesStarted = true;

			try
			{
				string ver = dte.Version;

				if (ver.Length > 4)
				{
					string assemblyStr;
					System.Diagnostics.FileVersionInfo fvi;

					// Only the first four characters of the host version pick the host-specific
					// assembly. Any prefix not listed falls through to the 2012 assembly.
					if (ver.Substring(0, 4).Equals("2019"))
						assemblyStr = "SytaFen.Ssms2019";
					else if (ver.Substring(0, 4).Equals("2016") || ver.Substring(0, 4).Equals("2017"))
						assemblyStr = "SytaFen.Ssms2017";
					else if (ver.Substring(0, 4).Equals("2015"))
					{
						assemblyStr = "SytaFen.Ssms2016";

						// The host executable's own file version is checked here, because the
						// automation version alone does not tell the preview builds apart.
						fvi = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileVersionInfo;

						if (fvi.FileMinorPart <= 130 && fvi.ProductBuildPart < 13000)
						{
							SA_DLL.LogErrorW("The Preview version of SQL Server Management Studio 2016 is outdated and not supported. Please upgrade your SQL Server Management Studio 2016 to a more recent version. The upgrade is free.", 1);
							// Returning here skips creating saDocuments as well, so document
							// handling stays off for these builds.
							return;
						}
					}
					else if (ver.Substring(0, 4).Equals("2014"))
						assemblyStr = "SytaFen.Ssms2014";
					else
						assemblyStr = "SytaFen.Ssms2012";

					Assembly asm = Assembly.Load(assemblyStr);
					if (asm != null)
					{
						Type type = asm.GetType("SytaFen.SsmsOE");
						if (type != null)
							Activator.CreateInstance(type);
					}
				}
			}
			catch (Exception e)
			{
				SA_DLL.LogError(e, "Loading of Object Explorer add-in failed.", "");
			}

			// This runs even after a failed assembly load, so document handling works without the
			// Object Explorer part.
			if (dte != null)
				DocMng = new saDocuments(dte);
		}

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
				dte = (DTE)Marshal.GetActiveObject("VisualStudio.DTE.10.0");
			}

			// SSMS_IDE.Init starts the services (hook, Object Explorer add-in, documents) and keeps
			// the DTE for the menus and grid commands.
			SSMS_IDE.Init(dte);
		}
	}
}
