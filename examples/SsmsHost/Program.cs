// SSMS host example: plays SQL Server Management Studio for the add-ins and Object Explorer
// assemblies it loads by name, and the native core for an add-in that serves it menus.
// Usage: SsmsHost [2012|2005|<DTE version>] [assembly [type]]
// (defaults: 2012 SytaFen.Ssms2012 SytaFen.SsmsOE; 2005 SytaFen.Ssms2005Ent SytaFen.SsmsOE).
using System;
using System.Data.SqlTypes;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.SqlServer.Management.UI.VSIntegration.Editors;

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
      Core core = Core.Start(Assembly.Load(assembly), host.Window.Handle);
      QueryWindow query = host.OpenQuery("SQLQuery1.sql", "", "select Id, Name, Amount from dbo.Orders");
      query.AddResults(new[] {
          new ResultColumn { Name = "Id", TypeName = "int", Size = 4, Precision = 10 },
          new ResultColumn { Name = "Name", TypeName = "nvarchar", Size = 50, AllowDBNull = true },
          new ResultColumn { Name = "Amount", TypeName = "decimal", Size = 17, Precision = 10, Scale = 2 } },
        new object[] { new SqlInt32(1), new SqlString("Ann"), new SqlDecimal(12.5m) },
        new object[] { new SqlInt32(2), SqlString.Null, new SqlDecimal(7m) },
        new object[] { new SqlInt32(3), new SqlString("Bob"), new SqlDecimal(30.25m) });
      if (core != null)
        host.Window.FormClosed += delegate { core.Call("Clear"); };
      host.ShowBars();
      Application.Run(host.Window);
    }
  }
}
