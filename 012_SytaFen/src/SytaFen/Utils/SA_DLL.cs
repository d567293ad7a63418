/*
 * Thin wrappers around exports of the native SytaFenPrefs.dll and SytaFen.dll. Each call looks up
 * the export again through WIN.LoadProcAddr, turns it into a StdCall delegate and invokes it with
 * the caller's arguments unchanged. Only LogErrorW catches exceptions, so logging never throws to
 * its caller. The LogError overloads build the text and choose how it is shown.
 */
using System;
using System.Runtime.InteropServices;

namespace SytaFen.Utils
{
  public static class SA_DLL
  {
    /// <summary>
    /// StdCall and the I4 return must match the native export's signature, or the stack and return
    /// value would be misread.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.I4)]
    private delegate int
        DocumentManagerEntryProc(IntPtr iCmd, IntPtr lPar);

    public static int DocumentManagerEntry(IntPtr iCmd, IntPtr lPar)
    {
      DocumentManagerEntryProc Proc =
        WIN.LoadProcAddr<DocumentManagerEntryProc>("SytaFenPrefs.dll", "DocumentManagerEntry");
      return Proc(iCmd, lPar);
    }

    /// <summary>
    /// LPWStr marshals the text as a UTF-16 string for the wide-character export.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate void
        LogErrorWProc([In][MarshalAs(UnmanagedType.LPWStr)] string logText, int msgBox);

    public static void LogErrorW(string logText, int msgBox)
    {
      try
      {
        LogErrorWProc Proc =
          WIN.LoadProcAddr<LogErrorWProc>("SytaFenPrefs.dll", "LogErrorW");
        Proc(logText, msgBox);
      }
      catch { }
    }

    /// <summary>
    /// Only the "Connect" context shows a message box. There the exception's Message alone is
    /// logged, while every other context logs the full exception text with its stack trace. msg is
    /// appended only when non-empty and not a repeat of e.Message. Example: ctx "Fetch", e.Message
    /// "x", msg "y" gives "Context: Fetch\n" plus e.ToString() plus "\ny".
    /// </summary>
    public static void LogError(Exception e, string ctx, string msg)
    {
      int msgBox = ctx == "Connect" ? 1 : 0;
      string logText = "Context: " + ctx + "\n";
      if (e != null)
      {
        if (msgBox == 0)
          logText += e.ToString();
        else
          logText += "Message: " + e.Message;
        if (msg != "" && msg != e.Message)
          logText += "\n" + msg;
      }
      else
        logText += "Message: " + msg;
      LogErrorW(logText, msgBox);
    }

    public static void LogError(string msg)
    {
      LogErrorW(msg, 1); // msgBox = 1 means log to file and show messagebox
    }

    /// <summary>
    /// Writes to the managed trace file, not through the native logger.
    /// </summary>
    public static void SADebugLog(string msg)
    {
      WIN.SADebugLog(msg);
    }

    public static void LogBalloon(string msg)
    {
      LogErrorW(msg, 2); // msgBox = 2 means log to file and show balloon
    }

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate void PrefsShowProc(byte about);

    /// <summary>
    /// Unlike the others, this export comes from SytaFen.dll, not SytaFenPrefs.dll.
    /// </summary>
    public static void PrefsShow(byte about)
    {
      PrefsShowProc Proc =
        WIN.LoadProcAddr<PrefsShowProc>("SytaFen.dll", "PrefsShow");
      Proc(about);
    }

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate void WPFFrameEventProc(IntPtr saview, int event_code);

    /// <summary>
    /// Forwards the view pointer and event code as they are.
    /// </summary>
    public static void WPFFrameEvent(IntPtr saview, int event_code)
    {
      WPFFrameEventProc Proc =
        WIN.LoadProcAddr<WPFFrameEventProc>("SytaFenPrefs.dll", "WPFFrameEvent");
      Proc(saview, event_code);
    }

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.I4)]
    private delegate int SetConnCallbackProc(IntPtr gc, IntPtr gc2, int offs, int len);
    /// <summary>
    /// gc, gc2, offs and len are passed through unchanged, and the native result is returned as is.
    /// </summary>
    public static int SetConnCallback(IntPtr gc, IntPtr gc2, int offs, int len)
    {
      SetConnCallbackProc Proc =
        WIN.LoadProcAddr<SetConnCallbackProc>("SytaFenPrefs.dll", "SetConnCallback");
      return Proc(gc, gc2, offs, len);
    }

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate void CbtHookInitProc();
    public static void CbtHookInit()
    {
      CbtHookInitProc Proc =
        WIN.LoadProcAddr<CbtHookInitProc>("SytaFen.dll", "CbtHookInit");
      Proc();
    }

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate void ExecOECommandProc(IntPtr cmdPtr);
    public static void ExecOECommand(IntPtr cmdPtr)
    {
      ExecOECommandProc Proc =
        WIN.LoadProcAddr<ExecOECommandProc>("SytaFenPrefs.dll", "ExecOECommand");
      Proc(cmdPtr);
    }
  }
}
