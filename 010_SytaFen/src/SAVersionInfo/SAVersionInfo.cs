/*
 * Holds one compile-time constant: the file version string, in four dotted parts.
 */
namespace SAVersionInfo
{
    static class SAVersionInfo
    {
        public const string fileVesion = "11.3.277.0";
    } //SAVersionInfo
}
