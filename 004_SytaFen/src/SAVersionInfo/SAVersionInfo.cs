// Version info of the Sql Assistant
namespace SAVersionInfo {
    /// <summary>
    /// Only the constant is used, so no instance is needed.
    /// </summary>
    static class SAVersionInfo { // consts are implicitly static
        public const string fileVesion = "11.3.277.0";
    }
}
