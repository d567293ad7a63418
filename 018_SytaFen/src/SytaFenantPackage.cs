/*
 * Registers the Grid Columns tool window and, shortly after initializing, looks up the DTE
 * automation object for SSMS_IDE. Initialize starts a one-shot timer. Its handler sets a
 * SkipLoading value under the package's user registry key and then calls FindDTEService on the
 * thread that ran Initialize. ShowGridColumnsPane refreshes the tool window and shows it, and the
 * static Instance gives other code a way to reach the package.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System.ComponentModel.Design;
using EnvDTE;
using EnvDTE80;
using Microsoft.Win32;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


namespace SytaFen
{
    [Guid(SytaFenantPackage.PackageGuidString)]
    [ProvideToolWindow(typeof(GridColumnsToolPane))]
    public sealed class SytaFenantPackage : Package
    {
        /// <summary>
        /// SytaFenantPackage GUID string.
        /// </summary>
        public const string PackageGuidString = "F94DB1BB-ED07-47E6-8B7E-A895B5ACD398";
        /// <summary>
        /// Set by the constructor to the most recently created package.
        /// </summary>
        public static SytaFenantPackage Instance;
        private SynchronizationContext MainThread;

        /// <summary>
        /// Initializes a new instance of the <see cref="SytaFenantPackage"/> class.
        /// </summary>
        public SytaFenantPackage()
        {
            Instance = this;
        }

        protected override void Initialize()
        {
            base.Initialize();
            AddSkipLoading();
        }

        private void AddSkipLoading()
        {
            // Elapsed runs on a thread-pool thread 2000 ms after Start; the handler's Stop call
            // makes it run once.
            System.Timers.Timer t = new System.Timers.Timer(2000);
            // Captured on the thread that calls Initialize, so that the lookup below can be sent
            // back to it.
            MainThread = SynchronizationContext.Current;
            t.Elapsed += (object sender, System.Timers.ElapsedEventArgs args) => 
            {
                t.Stop();

                // The key path carries the same GUID as PackageGuidString.
                RegistryKey key = UserRegistryRoot.CreateSubKey("Packages\\{F94DB1BB-ED07-47E6-8B7E-A895B5ACD398}");
                if (key != null)
                {
                    key.SetValue("SkipLoading", 1);
                    key.Close();
                }

                // Send blocks the timer thread until FindDTEService has run on the captured
                // context.
                MainThread.Send((object state) =>
                {
                    FindDTEService(true);
                }, null);
            };

            t.Start();
        }

        public static void FindDTEService(bool noError)
        {
            // Once SSMS_IDE has a DTE, later calls do nothing.
            if (SSMS_IDE.dte != null)
            {
                return;
            }

            try
            {
                SSMS_IDE.Init((EnvDTE.DTE)Package.GetGlobalService(typeof(SDTE)));
                return;
            }
            catch 
            { }

            // If the global service fails, the running objects registered as VisualStudio.DTE.17.0
            // down to VisualStudio.DTE.10.0 are tried. The first one for which GetActiveObject and
            // Init both succeed ends the loop; if none does, the method returns without a DTE.
            for (int i = 17; i >= 10; i--)
            {
                try
                {
                    SSMS_IDE.Init((DTE)Marshal.GetActiveObject("VisualStudio.DTE." + i.ToString() + ".0"));
                }
                catch
                {
                    continue;
                }
                break;
            }
        }

        public void ShowGridColumnsPane()
        {
            // The true argument creates instance 0 of the pane if it does not exist yet.
            ToolWindowPane window = this.FindToolWindow(typeof(GridColumnsToolPane), 0, true);
            if (window == null || window.Frame == null)
            {
                throw new System.NotSupportedException("Cannot create tool window");
            }

            ((GridColumnsToolPane)window).Control.RefreshData();

            // The pane's data is refreshed before it is shown, and a failing Show result is turned
            // into an exception.
            IVsWindowFrame windowFrame = (IVsWindowFrame)window.Frame;
            ErrorHandler.ThrowOnFailure(windowFrame.Show());
        }
    }
}
