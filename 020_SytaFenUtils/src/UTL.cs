/*
 * Builds error text and passes it, with an integer flag, to the LogErrorW function exported by
 * SytaFenPrefs.dll; exceptions from that call are swallowed.
 */
using System;
using System.Runtime.InteropServices;

namespace SytaFen.Utils
{
    public static class UTL
    {        
        [DllImport("SytaFenPrefs.dll", EntryPoint = "LogErrorW")]
        public static extern void LogErrorW([In, MarshalAs(UnmanagedType.LPWStr)] string logText, int msgBox);

        static public void LogError(Exception e, String ctx, string msg)
        {
            try
            {
                // Only the context "Connect" sets the flag to 1; that case logs e.Message rather
                // than the full e.ToString() text.
                int msgBox = (ctx == "Connect") ? 1 : 0;

                string logText = "Context: " + ctx + "\n";
                if (null != e)
                {
                    if (0 == msgBox)
                        logText += e.ToString();
                    else logText += "Message: " + e.Message;
                }
                else logText += "Message: " + msg;
                LogErrorW(logText, msgBox);
            }
            catch
            {
            }
        }

        static public void LogError(string msg)
        {
            try
            {
                // The message goes out unchanged, always with flag 1.
                LogErrorW(msg, 1);
            }
            catch
            {
            }
        }
    }
}
