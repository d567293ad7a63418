/*
 * Holds the file version string as the compile-time constant fileVesion.
 */
namespace SAVersionInfo
{
    static class SAVersionInfo
    {
        public const string fileVesion = "11.3.277.0";
    }
}
