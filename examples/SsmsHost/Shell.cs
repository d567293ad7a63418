// Stands in for the VS shell's service provider (the site VS gives its packages), answering SDTE
// with the host's DTE and no other service. The host makes it the Shell's global provider, which
// Package.GetGlobalService asks, through the Shell's own ServiceProvider.CreateFromSetSite, as VS
// does when it sites its first package.
using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace SsmsHost
{
  public class Shell : Microsoft.VisualStudio.OLE.Interop.IServiceProvider
  {
    readonly object dte;

    Shell(object dte)
    {
      this.dte = dte;
    }

    public static void Site(object dte)
    {
      try
      {
        ServiceProvider.CreateFromSetSite(new Shell(dte));
      }
      catch (InvalidOperationException)
      {
        // The provider is set; the Shell's note of it in VS's activity log (not played) fails.
      }
    }

    public int QueryService(ref Guid service, ref Guid iid, out IntPtr obj)
    {
      obj = service == typeof(SDTE).GUID ? Marshal.GetIUnknownForObject(dte) : IntPtr.Zero;
      return obj == IntPtr.Zero ? unchecked((int)0x80004002) : 0;  // E_NOINTERFACE
    }
  }
}
