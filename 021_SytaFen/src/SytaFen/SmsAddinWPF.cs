using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Extensibility;
using EnvDTE;
using EnvDTE80;
using SytaFen.Utils;

namespace SytaFen
{
    /// <summary>
    /// The GUID is this add-in's COM class identity, so changing it means registering the add-in
    /// again.
    /// </summary>
    [Guid("9B0DFC0E-9B57-4FEE-89C5-B68A040186C2")]
    public class SmsAddinWPF : IDTExtensibility2
    {
        private static EnvDTE.DTE dte;

        #region IDTExtensibility2 membres

        // Called when the addin is loaded (connected to SSMS)
        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            // Kept static so OnStartupComplete can read the host version after connection.
            dte = ((AddIn)addInInst).DTE;
            // Loaded after start-up, the add-in gets no OnStartupComplete.
            if (connectMode == ext_ConnectMode.ext_cm_AfterStartup)
                OnStartupComplete(ref custom);
        }


        // Called when SSMS has finished loading
        public void OnStartupComplete(ref Array custom)
        {
            // Options are only available with SQL Server >= 2012, so addon must load SSMS-specific add-in module
            try
            {
                string ver = dte.Version;
                // A version string of four characters or fewer loads no module at all.
                if (ver.Length > 4)
                {
                    // Only a "2014" prefix selects the 2014 module; any other version falls back
                    // to the 2012 module.
                    string name = (ver.Substring(0, 4).Equals("2014")) ? "SytaFen.Ssms2014" : "SytaFen.Ssms2012";
                    System.Reflection.Assembly extAsm = System.Reflection.Assembly.Load(name);
                    if (extAsm != null)
                    {
                        // The instance is created and not kept, so any setup has to happen in its
                        // constructor.
                        Type extType = extAsm.GetType("SytaFen.SsmsOE");
                        if (extType != null)
                            Activator.CreateInstance(extType);
                    }
                }
            }
            catch (Exception ex)
            {
                // This context is not "Connect", so the full exception text is logged without a
                // message box.
                UTL.LogError(ex, "Loading of Object Explorer add-in failed.", "");
            }
        }


        // Not used, inherited from IDTExtensibility2
        public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
        {
        }

        // Not used, inherited from IDTExtensibility2
        public void OnAddInsUpdate(ref Array custom)
        {
        }

        // Not used, inherited from IDTExtensibility2
        public void OnBeginShutdown(ref Array custom)
        {
        }

        #endregion
    }
}
