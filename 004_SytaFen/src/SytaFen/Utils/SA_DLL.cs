// C# delegates for functions exported from SytaFen.dll DLLs

using System;
using System.Runtime.InteropServices;

namespace SytaFen.Utils {
    /// <summary>
    /// Each wrapper resolves its export from SytaFen.dll or SytaFenPrefs.dll through
    /// WIN.LoadProcAddr on every call, so the DLL is loaded lazily on first use. When the DLL or
    /// export is missing the delegate is null and calling it throws; only LogErrorW catches that,
    /// and the other wrappers pass the exception to their callers.
    /// </summary>
    public static class SA_DLL {
        #region Delegates

        delegate void CbtHookInitProc();

        delegate int DocumentManagerEntryProc(IntPtr iCmd, IntPtr lPar);

        delegate void ExecOECommandProc(IntPtr cmdPtr);

        delegate void LogErrorWProc(
            [In, MarshalAs(UnmanagedType.LPWStr)]
            String logText, Int32 msgBox);

        delegate void PrefsShowProc(byte about);

        delegate int SetConnCallbackProc(IntPtr gc, IntPtr gc2, int offs, int len);

        delegate void WPFFrameEventProc(IntPtr saview, int event_code);

        #endregion

        #region Exports

        public static int DocumentManagerEntry(IntPtr iCmd, IntPtr lPar) {
            DocumentManagerEntryProc Proc = WIN.LoadProcAddr<DocumentManagerEntryProc>("SytaFenPrefs.dll", "DocumentManagerEntry");
            return Proc(iCmd, lPar);
        }

        public static void LogErrorW(string logText, int msgBox) {
            try {
                LogErrorWProc Proc = WIN.LoadProcAddr<LogErrorWProc>("SytaFenPrefs.dll", "LogErrorW");
                Proc(logText, msgBox);
            } catch { }
        }

        public static void LogError(Exception e, String ctx, String msg) {
            // Context "Connect" gets mode 1 and only the exception message; any other context logs
            // the full exception text with mode 0. For example, ctx "Connect" with message
            // "timeout" and msg "" gives "Context: Connect\nMessage: timeout".
            int msgBox = (ctx == "Connect" ? 1 : 0);
            String outMsg = "Context: " + ctx + "\n";
            if (e != null) {
                if (msgBox == 0) outMsg += e.ToString();
                else outMsg += "Message: " + e.Message;
                // msg is added only when it carries something beyond the exception message.
                if (msg != "" && msg != e.Message) outMsg += "\n" + msg;
            } else outMsg += "Message: " + msg;
            LogErrorW(outMsg, msgBox);
        }

        public static void LogError(string msg) {
            // Both helpers pass the text through unchanged, differing only in the mode: 1 here, 2
            // for LogBalloon.
            LogErrorW(msg, 1);
        }

        public static void LogBalloon(string msg) {
            LogErrorW(msg, 2);
        }

        public static void PrefsShow(byte about) {
            PrefsShowProc Proc = WIN.LoadProcAddr<PrefsShowProc>("SytaFen.dll", "PrefsShow");
            Proc(about);
        }

        public static void WPFFrameEvent(IntPtr saview, int event_code) {
            WPFFrameEventProc Proc = WIN.LoadProcAddr<WPFFrameEventProc>(
                "SytaFenPrefs.dll", "WPFFrameEvent");
            Proc(saview, event_code);
        }

        public static int SetConnCallback(IntPtr gc, IntPtr gc2, int offs, int len) {
            SetConnCallbackProc Proc = WIN.LoadProcAddr<SetConnCallbackProc>("SytaFenPrefs.dll", "SetConnCallback");
            return Proc(gc, gc2, offs, len);
        }

        public static void CbtHookInit() {
            CbtHookInitProc Proc = WIN.LoadProcAddr<CbtHookInitProc>("SytaFen.dll", "CbtHookInit");
            Proc();
        }

        public static void ExecOECommand(IntPtr cmdPtr) {
            ExecOECommandProc Proc = WIN.LoadProcAddr<ExecOECommandProc>("SytaFenPrefs.dll", "ExecOECommand");
            Proc(cmdPtr);
        }

        #endregion
    }
}
