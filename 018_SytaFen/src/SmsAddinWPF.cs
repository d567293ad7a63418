/*
 * Add-in entry point implementing IDTExtensibility2: on connection it keeps the host's DTE object,
 * and once start-up is complete it logs and hands that DTE to SSMS_IDE.Init.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using EnvDTE;
using Extensibility;
using IServiceProvider = System.IServiceProvider;
using SytaFen.Utils;

namespace SytaFen
{
    [Guid("9B0DFC0E-9B57-4FEE-89C5-B68A040186C2")]
    [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1650:ElementDocumentationMustBeSpelledCorrectly", Justification = "Spelling of Addin")]
    public class SmsAddinWPF : IDTExtensibility2
    {
        /// <summary>
        /// Set in OnConnection and read by OnStartupComplete, so the connection must come first.
        /// </summary>
        private DTE dte;

        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            dte = ((EnvDTE.AddIn)addInInst).DTE;
            // Loaded after start-up, the add-in gets no OnStartupComplete.
            if (connectMode == ext_ConnectMode.ext_cm_AfterStartup)
                OnStartupComplete(ref custom);
        }

        public void OnStartupComplete(ref Array custom)
        {
            WIN.SADebugLog("COM Add-in: OnStartupComplete");

            SSMS_IDE.Init(dte);
        }

        public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
        {
        }

        public void OnAddInsUpdate(ref Array custom)
        {
        }

        public void OnBeginShutdown(ref Array custom)
        {
            WIN.SADebugLog("COM Add-in: OnBeginShutdown");
        }
    }
}
