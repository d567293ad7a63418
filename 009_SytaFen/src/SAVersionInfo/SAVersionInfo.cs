/*
 * Holds a single file version string as a compile-time constant.
 */
using System.Runtime.CompilerServices;
using System.Windows.Forms;


namespace SAVersionInfo
{
    static class SAVersionInfo
    {
        /// <summary>
        /// Being const, this value is baked into each assembly that references it.
        /// </summary>
        public const string fileVesion = "11.3.277.0";
    }

}
