using System;
using System.Runtime.InteropServices;

namespace SytaFen.Utils
{
	public static class UTL
	{
		[DllImport("SytaFenPrefs.dll")]
		public static extern void LogErrorW([In,MarshalAs(UnmanagedType.LPWStr)] string logText, int msgBox);

		public static void LogError(Exception e, string ctx, string msg)
		{
			try
			{
				// msgBox is the message-box flag passed to LogErrorW; only the
				// "Connect" context gets 1, and that context logs just e.Message instead of the
				// full exception.
				int msgBox = ctx == "Connect" ? 1 : 0;  //we always want to know when a connection cannot be established
				string logText = "Context: " + ctx + "\n";
				if(e != null)
				{
					if(msgBox == 0) logText += e.ToString();
					else logText += "Message: " + e.Message;
				}
				else logText += "Message: " + msg;

				// Any exception from the native call, such as a missing DLL, is swallowed so
				// reporting never throws.
				LogErrorW(logText, msgBox);
			}
			catch
			{
				//nothing to do
			}
		}

		public static void LogError(string msg)
		{
			try
			{
				LogErrorW(msg, 1);
			}
			catch
			{
				//nothing to do
			}
		}
	}
}
