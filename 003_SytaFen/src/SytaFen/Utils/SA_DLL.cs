/*
 * Calls functions exported by the native SytaFenPrefs.dll and SytaFen.dll. Each entry point is
 * resolved through WIN.LoadProcAddr on every call and invoked through a private delegate that
 * mirrors its signature. The LogError overloads build text and pass it to LogErrorW together with
 * a mode of 0, 1 or 2.
 */
namespace SytaFen.Utils
{
    using System;
    using System.Runtime.InteropServices;

    public static class SA_DLL
    {
        /// <summary>
        /// Each delegate must match the native export's parameters exactly. LogErrorWProc marshals
        /// its text as a UTF-16 string.
        /// </summary>
        private delegate void CbtHookInitProc();

        private delegate int DocumentManagerEntryProc(IntPtr iCmd, IntPtr lPar);

        private delegate void ExecOECommandProc(IntPtr cmdPtr);

        private delegate void LogErrorWProc([In] [MarshalAs(UnmanagedType.LPWStr)] string logText, int msgBox);

        private delegate void PrefsShowProc(byte about);

        private delegate int SetConnCallbackProc(IntPtr gc, IntPtr gc2, int offs, int len);

        private delegate void WPFFrameEventProc(IntPtr saview, int event_code);

        /// <summary>
        /// LoadProcAddr returns null when the library or export is missing. In that case this call,
        /// like the other wrappers except LogErrorW, throws NullReferenceException.
        /// </summary>
        public static int DocumentManagerEntry(IntPtr iCmd, IntPtr lPar)
        {
            DocumentManagerEntryProc proc = WIN.LoadProcAddr<DocumentManagerEntryProc>("SytaFenPrefs.dll", "DocumentManagerEntry");
            return proc(iCmd, lPar);
        }

        /// <summary>
        /// Any exception is swallowed here, including a missing library or export, so a logging
        /// failure never reaches the caller.
        /// </summary>
        public static void LogErrorW(string logText, int msgBox)
        {
            try
            {
                LogErrorWProc proc = WIN.LoadProcAddr<LogErrorWProc>("SytaFenPrefs.dll", "LogErrorW");
                proc(logText, msgBox);
            }
            catch
            {
            }
        }

        public static void LogError(Exception e, string ctx, string msg)
        {
            // Only the "Connect" context uses mode 1, and in that case only e.Message is written
            // instead of the full e.ToString() with its stack trace.
            int msgBox = ctx == "Connect" ? 1 : 0;
            string text = "Context: " + ctx + "\n";
            if (e != null)
            {
                if (msgBox == 0)
                {
                    text += e.ToString();
                }
                else
                {
                    text = text + "Message: " + e.Message;
                }
                // msg is appended only when it is non-empty and differs from the exception
                // message. Example: ctx "Load", e.Message "x" and msg "y" give "Context: Load\n",
                // then e.ToString(), then "\ny".
                if (msg != "" && msg != e.Message)
                {
                    text = text + "\n" + msg;
                }
            }
            else
            {
                text = text + "Message: " + msg;
            }
            LogErrorW(text, msgBox);
        }

        /// <summary>
        /// Passes the text unchanged with mode 1, the same mode that LogError(e, ctx, msg) uses for
        /// the Connect context.
        /// </summary>
        public static void LogError(string msg)
        {
            LogErrorW(msg, 1);
        }

        /// <summary>
        /// Same as LogError(string), but with mode 2.
        /// </summary>
        public static void LogBalloon(string msg)
        {
            LogErrorW(msg, 2);
        }

        public static void PrefsShow(byte about)
        {
            PrefsShowProc proc = WIN.LoadProcAddr<PrefsShowProc>("SytaFen.dll", "PrefsShow");
            proc(about);
        }

        public static void WPFFrameEvent(IntPtr saview, int event_code)
        {
            WPFFrameEventProc proc = WIN.LoadProcAddr<WPFFrameEventProc>("SytaFenPrefs.dll", "WPFFrameEvent");
            proc(saview, event_code);
        }

        public static int SetConnCallback(IntPtr gc, IntPtr gc2, int offs, int len)
        {
            SetConnCallbackProc proc = WIN.LoadProcAddr<SetConnCallbackProc>("SytaFenPrefs.dll", "SetConnCallback");
            return proc(gc, gc2, offs, len);
        }

        public static void CbtHookInit()
        {
            CbtHookInitProc proc = WIN.LoadProcAddr<CbtHookInitProc>("SytaFen.dll", "CbtHookInit");
            proc();
        }

        public static void ExecOECommand(IntPtr cmdPtr)
        {
            ExecOECommandProc proc = WIN.LoadProcAddr<ExecOECommandProc>("SytaFenPrefs.dll", "ExecOECommand");
            proc(cmdPtr);
        }
    }
}
