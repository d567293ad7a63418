using System.Reflection;

// The banner shows the product version, which comes from the file version.
[assembly: AssemblyVersion(SAVersionInfo.SAVersionInfo.fileVesion)]
[assembly: AssemblyFileVersion(SAVersionInfo.SAVersionInfo.fileVesion)]
