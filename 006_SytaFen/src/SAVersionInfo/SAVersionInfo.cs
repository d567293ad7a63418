/*
 * Holds this assembly's file version as a compile-time string constant.
 */
namespace SAVersionInfo
{
    static class SAVersionInfo
    {
        public const string fileVesion = "11.3.277.0";
    }
}
