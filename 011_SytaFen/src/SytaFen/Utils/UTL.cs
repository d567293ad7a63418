/*
 * Builds error text and passes it to the native LogErrorW export, swallowing any exception raised
 * along the way.
 */
using System;
using System.Runtime.InteropServices;

namespace SytaFen.Utils
{
	public static class UTL
	{
		[DllImport("SytaFenPrefs.dll")]
		public static extern void LogErrorW([In][MarshalAs(UnmanagedType.LPWStr)] string logText, int msgBox);

		public static void LogError(Exception e, string ctx, string msg) {
			try {
				// Only the "Connect" context passes 1 and logs just the exception message; any
				// other context passes 0 and logs the full exception text.
				int flg = (ctx == "Connect") ? 1 : 0;
				string log = "Context: " + ctx + "\n";
				if (e != null) {
					log += (flg == 0) ? e.ToString() : "Message: " + e.Message;
				} else {
					log += "Message: " + msg;
				}
				LogErrorW(log, flg);
			}
			catch { }
		}

		public static void LogError(string msg) {
			try {
				// Sends the text unchanged, with the same flag of 1 as the "Connect" case.
				LogErrorW(msg, 1);
			}
			catch { }
		}
	}
}
