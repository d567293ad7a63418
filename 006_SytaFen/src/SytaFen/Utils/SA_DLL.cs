/*
 * Wraps exports of the native SytaFen.dll and SytaFenPrefs.dll. Each wrapper looks the function up
 * by name through WIN.LoadProcAddr on every call, gets a delegate matching its signature, and
 * invokes it. LoadProcAddr returns null when the library or export is missing. Only LogErrorW
 * catches the resulting failure; the other wrappers let the NullReferenceException reach their
 * callers. LogError turns an exception and its context into one text that is passed to the native
 * logger with a mode number.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace SytaFen.Utils
{
    public static class SA_DLL
    {
        private delegate void CbtHookInitProc();

        private delegate int DocumentManagerEntryProc(IntPtr iCmd, IntPtr lPar);

        private delegate void ExecOECommandProc(IntPtr cmdPtr);

        /// <summary>
        /// The text is marshalled as a pointer to a UTF-16 string.
        /// </summary>
        private delegate void LogErrorWProc([In][MarshalAs(UnmanagedType.LPWStr)] string logText, int msgBox);

        private delegate void PrefsShowProc(byte about);

        private delegate int SetConnCallbackProc(IntPtr gc, IntPtr gc2, int offs, int len);

        private delegate void WPFFrameEventProc(IntPtr saview, int event_code);

        public static int DocumentManagerEntry(IntPtr iCmd, IntPtr lPar)
        {
            DocumentManagerEntryProc func = WIN.LoadProcAddr<DocumentManagerEntryProc>("SytaFenPrefs.dll", "DocumentManagerEntry");
            return func(iCmd, lPar);
        }

        public static void LogErrorW(string logText, int msgBox)
        {
            try
            {
                LogErrorWProc func = WIN.LoadProcAddr<LogErrorWProc>("SytaFenPrefs.dll", "LogErrorW");
                func(logText, msgBox);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Context "Connect" selects mode 1 and only the exception message. Any other context
        /// selects mode 0 and the full exception text. msg is appended when it is non-empty and
        /// differs from the message. Example: context "OnConnection" with an exception gives mode 0
        /// and "Context: OnConnection\n" followed by e.ToString().
        /// </summary>
        public static void LogError(Exception e, string ctx, string msg)
        {
            int m;
            string s;

            m = ctx == "Connect" ? 1 : 0;
            s = "Context: " + ctx + "\n";
            if (e != null)
            {
                if (m == 0) s += e.ToString();
                else s += "Message: " + e.Message;
                if (msg != "" && msg != e.Message) s += "\n" + msg;
            }
            else s += "Message: " + msg;
            LogErrorW(s, m);
        }

        /// <summary>
        /// Passes the text unchanged with mode 1. LogBalloon uses mode 2.
        /// </summary>
        public static void LogError(string msg)
        {
            LogErrorW(msg, 1);
        }

        public static void LogBalloon(string msg)
        {
            LogErrorW(msg, 2);
        }

        public static void PrefsShow(byte about)
        {
            PrefsShowProc func = WIN.LoadProcAddr<PrefsShowProc>("SytaFen.dll", "PrefsShow");
            func(about);
        }

        public static void WPFFrameEvent(IntPtr saview, int event_code)
        {
            WPFFrameEventProc func = WIN.LoadProcAddr<WPFFrameEventProc>("SytaFenPrefs.dll", "WPFFrameEvent");
            func(saview, event_code);
        }

        public static int SetConnCallback(IntPtr gc, IntPtr gc2, int offs, int len)
        {
            SetConnCallbackProc func = WIN.LoadProcAddr<SetConnCallbackProc>("SytaFenPrefs.dll", "SetConnCallback");
            return func(gc, gc2, offs, len);
        }

        public static void CbtHookInit()
        {
            CbtHookInitProc func = WIN.LoadProcAddr<CbtHookInitProc>("SytaFen.dll", "CbtHookInit");
            func();
        }

        public static void ExecOECommand(IntPtr cmdPtr)
        {
            ExecOECommandProc func = WIN.LoadProcAddr<ExecOECommandProc>("SytaFenPrefs.dll", "ExecOECommand");
            func(cmdPtr);
        }
    }
}
