/*
 * Binds managed calls to exports of the native SytaFen.dll and SytaFenPrefs.dll. Each wrapper
 * resolves its export through WIN.LoadProcAddr on every call and invokes it at once, using a
 * StdCall delegate whose signature must match the native function. Only LogErrorW catches
 * failures, so the logging helpers built on it swallow errors from the native side. The other
 * wrappers let a missing library or export surface as an exception when the null delegate is
 * invoked.
 */
using System;
using System.Runtime.InteropServices;

namespace SytaFen.Utils
{
    public static class SA_DLL
    {
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int DocumentManagerEntryProc(IntPtr iCmd, IntPtr lPar);
        public static int DocumentManagerEntry(IntPtr iCmd, IntPtr lPar)
        {
            var func = WIN.LoadProcAddr<DocumentManagerEntryProc>("SytaFenPrefs.dll", "DocumentManagerEntry");
            return func(iCmd, lPar);
        }

        /// <summary>
        /// CharSet.Unicode with LPWStr passes logText to the native side as a null-terminated
        /// UTF-16 pointer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate void LogErrorWProc([In] [MarshalAs (UnmanagedType.LPWStr)] string logText, int msgBox);
        public static void LogErrorW(string logText, int msgBox)
        {
            try
            {
                var func = WIN.LoadProcAddr<LogErrorWProc>("SytaFenPrefs.dll", "LogErrorW");
                func(logText, msgBox);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Formats an exception report and passes it on with msgBox 1 when ctx is Connect, else 0.
        /// With 0 the whole e.ToString() is logged, with 1 only e.Message, and msg is appended on
        /// its own line unless it is empty or equal to e.Message. Example: ctx Connect, message
        /// timeout, msg x gives "Context: Connect\nMessage: timeout\nx". A null e logs msg as the
        /// message.
        /// </summary>
        public static void LogError(Exception e, string ctx, string msg)
        {
            int msgBox = ctx == "Connect" ? 1 : 0;
            string logText = "Context: " + ctx + "\n";
            if (e != null)
            {
                if (msgBox == 0)
                {
                    logText = logText + e.ToString();
                }
                else
                {
                    logText = logText + "Message: " + e.Message;
                }
                if (msg != "" && msg != e.Message)
                {
                    logText = logText + "\n" + msg;
                }
            }
            else
            {
                logText = logText + "Message: " + msg;
            }
            LogErrorW(logText, msgBox);
        }

        /// <summary>
        /// Uses the same msgBox code 1 as the Connect context, passing the text unformatted.
        /// </summary>
        public static void LogError(string msg)
        {
            LogErrorW(msg, 1);
        }
        /// <summary>
        /// Uses msgBox code 2, passing the text unchanged.
        /// </summary>
        public static void LogBalloon(string msg)
        {
            LogErrorW(msg, 2);
        }

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void PrefsShowProc(byte about);
        public static void PrefsShow(byte about)
        {
            var func = WIN.LoadProcAddr<PrefsShowProc>("SytaFen.dll", "PrefsShow");
            func(about);
        }

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void WPFFrameEventProc(IntPtr saview, int event_code);
        public static void WPFFrameEvent(IntPtr saview, int event_code)
        {
            var func = WIN.LoadProcAddr<WPFFrameEventProc>("SytaFenPrefs.dll", "WPFFrameEvent");
            func(saview, event_code);
        }

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int SetConnCallbackProc(IntPtr gc, IntPtr gc2, int offs, int len);
        public static int SetConnCallback(IntPtr gc, IntPtr gc2, int offs, int len)
        {
            var func = WIN.LoadProcAddr<SetConnCallbackProc>("SytaFenPrefs.dll", "SetConnCallback");
            return func(gc, gc2, offs, len);
        }

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void CbtHookInitProc();
        public static void CbtHookInit()
        {
            var func = WIN.LoadProcAddr<CbtHookInitProc>("SytaFen.dll", "CbtHookInit");
            func();
        }

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void ExecOECommandProc(IntPtr cmdPtr);
        public static void ExecOECommand(IntPtr cmdPtr)
        {
            var func = WIN.LoadProcAddr<ExecOECommandProc>("SytaFenPrefs.dll", "ExecOECommand");
            func(cmdPtr);
        }
    }
}
