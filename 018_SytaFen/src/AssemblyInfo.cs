using System.Reflection;

[assembly: AssemblyTitle("")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("")]
[assembly: AssemblyProduct("ZenroVia SQL Assistant")]
[assembly: AssemblyCopyright("Copyright © 2006-2023 ZenroVia Technologies, Inc.)")]
[assembly: AssemblyTrademark("ZenroVia Technologies, Inc.")]
[assembly: AssemblyCulture("")]
[assembly: AssemblyVersion("1.0.0.0")]
