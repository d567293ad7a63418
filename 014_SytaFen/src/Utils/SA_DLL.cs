/*
 * Wraps native exports of SytaFenPrefs.dll and SytaFen.dll as static methods; each call resolves
 * the export again through WIN.LoadProcAddr and invokes the resulting delegate. Only LogErrorW
 * catches failures; in the others a missing library or export leaves the delegate null, so
 * invoking it throws NullReferenceException to the caller.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace SytaFen.Utils
{
	/// <summary>
	/// How LogErrorW shows a logged error besides writing it to the log.
	/// </summary>
	public enum UIKind { LogOnly = 0, MsgBoxErr = 1, BalloonErr = 2 }

	public static class SA_DLL
	{
		/// <summary>
		/// Each private delegate type sets the signature its export is called with and has to match
		/// the native one.
		/// </summary>
		private delegate int DocumentManagerEntryProc(IntPtr iCmd, IntPtr lPar);
		public static int DocumentManagerEntry(IntPtr iCmd, IntPtr lPar)
		{
			var fa = WIN.LoadProcAddr<DocumentManagerEntryProc>("SytaFenPrefs.dll", "DocumentManagerEntry");
			return fa(iCmd, lPar);
		}

		/// <summary>
		/// The text crosses as a null-terminated UTF-16 string; msgBox takes a UIKind value.
		/// </summary>
		private delegate void LogErrorWProc([In, MarshalAs(UnmanagedType.LPWStr)] string logText, int msgBox);
		public static void LogErrorW(string logText, int msgBox)
		{
			try
			{
				var fa = WIN.LoadProcAddr<LogErrorWProc>("SytaFenPrefs.dll", "LogErrorW");
				fa(logText, msgBox);
			}
			catch { }
		}

		/// <summary>
		/// Context "Connect" gives kind 1, a message box showing only the exception message; any
		/// other context logs the full exception text with no extra UI. msg is appended when it is
		/// non-empty and differs from the exception message. With no exception, ctx "Load" and msg
		/// "x" give "Context: Load\nMessage: x".
		/// </summary>
		public static void LogError(Exception e, string ctx, string msg)
		{
			int type = ctx == "Connect" ? 1 : 0;

			string result = "Context: " + ctx + "\n";
			if (e != null)
			{
				if (type == 0)
					result = result + e.ToString();
				else
					result = result + "Message: " + e.Message;
				if (msg != "" && msg != e.Message) result = result + "\n" + msg;
			}
			else
				result = result + "Message: " + msg;

			LogErrorW(result, type);
		}

		public static void LogError(string msg)
		{
			LogErrorW(msg, (int)UIKind.MsgBoxErr);
		}

		public static void LogBalloon(string msg)
		{
			LogErrorW(msg, (int)UIKind.BalloonErr);
		}

		private delegate void PrefsShowProc(byte about);
		public static void PrefsShow(byte about)
		{
			// Exported by SytaFen.dll, not by SytaFenPrefs.dll like most of the others.
			var fa = WIN.LoadProcAddr<PrefsShowProc>("SytaFen.dll", "PrefsShow");
			fa(about);
		}

		private delegate void WPFFrameEventProc(IntPtr saview, int event_code);
		public static void WPFFrameEvent(IntPtr saview, int event_code)
		{
			var fa = WIN.LoadProcAddr<WPFFrameEventProc>("SytaFenPrefs.dll", "WPFFrameEvent");
			fa(saview, event_code);
		}

		private delegate int SetConnCallbackProc(IntPtr gc, IntPtr gc2, int offs, int len);
		public static int SetConnCallback(IntPtr gc, IntPtr gc2, int offs, int len)
		{
			var fa = WIN.LoadProcAddr<SetConnCallbackProc>("SytaFenPrefs.dll", "SetConnCallback");
			return fa(gc, gc2, offs, len);
		}

		private delegate void CbtHookInitProc();
		public static void CbtHookInit()
		{
			var fa = WIN.LoadProcAddr<CbtHookInitProc>("SytaFen.dll", "CbtHookInit");
			fa();
		}

		private delegate void ExecOECommandProc(IntPtr cmdPtr);
		public static void ExecOECommand(IntPtr cmdPtr)
		{
			var fa = WIN.LoadProcAddr<ExecOECommandProc>("SytaFenPrefs.dll", "ExecOECommand");
			fa(cmdPtr);
		}
	}
}
