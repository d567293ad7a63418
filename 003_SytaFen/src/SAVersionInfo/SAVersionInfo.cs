/*
 * Holds the assembly file version as a single compile-time string constant.
 */
namespace SAVersionInfo
{
    internal static class SAVersionInfo
    {
        public const string fileVesion = "11.3.277.0";
    }
}
