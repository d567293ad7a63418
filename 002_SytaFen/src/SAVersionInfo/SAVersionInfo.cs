/*
 * Holds the file version string as a compile-time constant.
 */
namespace SAVersionInfo
{
	static class SAVersionInfo
	{
		public const string fileVesion = "11.3.277.0";
	}
}
