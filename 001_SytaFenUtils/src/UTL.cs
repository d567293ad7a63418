using System;
using System.Runtime.InteropServices;

namespace SytaFen.Utils {
	public static class UTL {
		/// <summary>Логирование ошибок плагина</summary>
		/// <param name="msg">Сообщение об ошибке: описание того, что произошло</param>
		/// <param name="ctx">В этой функции ошибка возникла</param>
		public static void LogError(Exception e, string ctx, string msg) {
			// Any exception, including a missing SytaFenPrefs.dll, is swallowed so that error
			// logging never throws into its caller.
			try {
				// Only the "Connect" context passes 1 as msgBox, so other contexts are logged
				// without the dialog.
				int msgBox = (ctx == "Connect") ? 1 : 0;
				if (e != null) {
					LogErrorW("Message: " + e.Message + "\nContext: " + ctx + ((msg != "") ? "\n\n" + msg : ""), msgBox);
				} else {
					LogErrorW("Message: " + msg + "\nContext: " + ctx, msgBox);
				}
			} catch {}
		}

		/// <summary>Логирование ошибок плагина</summary>
		/// <param name="msg">Сообщение об ошибке: описание того, что произошло</param>
		public static void LogError(string msg) {
			try {
				// This overload always passes msgBox as 1.
				LogErrorW(msg, 1);
			} catch {}
		}

		[DllImport("SytaFenPrefs.dll", EntryPoint="LogErrorW")]
		public static extern void LogErrorW([In, MarshalAs(UnmanagedType.LPWStr)] string logText, int msgBox);
	}
}
