/*
 * Formats error reports and passes them to the native LogErrorW with a msgBox flag; both overloads
 * swallow any exception, including a failure to call the native library.
 */
using System.Runtime.InteropServices;

namespace SytaFen.Utils
{
    public static class UTL
    {
        [DllImport("SytaFenPrefs.dll")]
        public static extern void LogErrorW([In, MarshalAs(UnmanagedType.LPWStr)] string logText, int msgBox);

        public static void LogError(System.Exception e, string ctx, string msg)
        {
            try 
            {
                // Only context "Connect" sets the flag and logs just e.Message; other contexts log
                // the full e.ToString(). Without an exception, msg is logged.
                int mb = ctx == "Connect" ? 1 : 0;
                string logText = "Context: " + ctx + "\n";
                if (e != null)
                    if (mb == 0)
                        logText += e.ToString();
                    else
                        logText += "Message: " + e.Message;
                else
                    logText += "Message: " + msg;
                UTL.LogErrorW(logText, mb);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Always passes the flag as 1.
        /// </summary>
        public static void LogError(string msg)
        {
            try
            {
                UTL.LogErrorW(msg, 1);
            }
            catch
            {
            }
        }
    }
}
