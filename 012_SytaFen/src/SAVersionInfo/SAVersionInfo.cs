/*
 * Sets the assembly version and defines a separate file version string constant.
 */
using System.Reflection;

[assembly: AssemblyVersion( "1.0.0.0" )]

namespace SAVersionInfo
{
  internal static class SAVersionInfo
  {
    public const string fileVesion = "11.3.277.0";
  }
}
