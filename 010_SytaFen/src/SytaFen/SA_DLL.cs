/*
 * Forwards error logging, the license query and object-explorer commands to exports of
 * SytaFenPrefs.dll. Each export is resolved through WIN.LoadProcAddr on every call.
 */
using System;
using System.Runtime.InteropServices;

namespace SytaFen
{
    public static class SA_DLL
    {
        private delegate void ExecOECommandProc(IntPtr cmdPtr);
        private delegate int LicenseTypeProc();
        // marshal the string as a Unicode LPWStr instead of ANSI
        private delegate void LogErrorWProc(
            [In][MarshalAs(UnmanagedType.LPWStr)] string logText,
            int msgBox);


        private static void LogErrorW(string logText, int msgBox)
        {
            // Errors while loading or calling the export are dropped, so logging never throws.
            try
            {
                LogErrorWProc proc =
                    WIN.LoadProcAddr<LogErrorWProc>("SytaFenPrefs.dll", "LogErrorW");
                proc(logText, msgBox);
            }
            catch { }
        }

        public static void LogError(Exception e, string ctx, string msg)
        {
            // For example, LogError(ex, "Connect", "") logs "Context: Connect\nMessage: " plus
            // ex.Message with msgBox 1. Any other context logs the full ex.ToString() with msgBox
            // 0.
            int msgBox = (ctx == "Connect") ? 1 : 0; // suppress box if not connect

            string textString = "Context: " + ctx + "\n";
            if (e != null)
            {
                if (msgBox == 0) // log detailed info
                    textString += e.ToString();
                else // log what the user saw
                    textString += "Message: " + e.Message; 
                // msg is added only when it is non-empty and differs from the exception message.
                if (msg != "" && msg != e.Message)
                    textString += "\n" + msg;
            }
            else
                textString += "Message: " + msg; 
            LogErrorW(textString, msgBox);
        }

        public static void LogError(string msg)
        {
            LogErrorW(msg, 1);
        }

        /// <summary>
        /// LicenseType and ExecOECommand have no catch, so a missing DLL or export throws to the
        /// caller.
        /// </summary>
        public static int LicenseType()
        {
            LicenseTypeProc isDelegate =
                WIN.LoadProcAddr<LicenseTypeProc>("SytaFenPrefs.dll", "LicenseType");
            return isDelegate();
        }

        public static void ExecOECommand(IntPtr cmdPtr)
        {
            ExecOECommandProc proc =
                WIN.LoadProcAddr<ExecOECommandProc>("SytaFenPrefs.dll", "ExecOECommand");
            proc(cmdPtr);
            return;
        }
    }
}
