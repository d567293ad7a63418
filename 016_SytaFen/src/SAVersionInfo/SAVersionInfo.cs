/*
 * Holds the product file version as a compile-time constant.
 */
using System.Runtime.CompilerServices;

namespace SAVersionInfo
{
    static class SAVersionInfo
    {
        public const string fileVesion = "11.3.277.0";
    }
}
