// SSMS host example: plays SQL Server Management Studio for the add-ins and Object Explorer
// assemblies it loads by name. Usage: SsmsHost [2012|2005] [assembly [type]]
// (defaults: 2012 SytaFen.Ssms2012 SytaFen.SsmsOE; 2005 SytaFen.Ssms2005Ent SytaFen.SsmsOE).
using System;
using System.Windows.Forms;

namespace SsmsHost
{
  static class Program
  {
    [STAThread]
    static void Main(string[] args)
    {
      string version = args.Length > 0 ? args[0] : "2012";
      string assembly = args.Length > 1 ? args[1] : version == "2005" ? "SytaFen.Ssms2005Ent" : "SytaFen.Ssms2012";
      Ssms host = new Ssms(version);
      host.LoadAddIn(assembly, args.Length > 2 ? args[2] : "SytaFen.SsmsOE");
      Application.Run(host.Window);
    }
  }
}
