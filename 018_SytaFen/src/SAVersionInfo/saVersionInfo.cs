namespace SAVersionInfo {
	static class SAVersionInfo {
		/// <summary>
		/// Const values are copied into calling assemblies at build time, so changing them needs
		/// those rebuilt.
		/// </summary>
		public const string fileVesion = "12.4.476.0";
		public const string copyright = "Copyright © 2006-2023 ZenroVia Technologies, Inc.";
	}
}
