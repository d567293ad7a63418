namespace SAVersionInfo {
  /// <summary>
  /// Shared version text for the manager assembly.
  /// </summary>
  static class SAVersionInfo {
    public const string copyright = "Copyright © 2006-2021 ZenroVia Technologies, Inc.";
    public const string fileVesion = "12.0.175.0";
  }
}
