using System;
using System.IO;
using Xunit;

// One X display and process-wide reflection caches in the parts: no parallel tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Toad.Tests {
	// A fresh Toad host (main form, one editor on query.sql, SQLite database) for every test.
	public abstract class ToadTest : IDisposable {
		protected readonly string Dir = Path.Combine(Path.GetTempPath(), "ToadTests-" + Guid.NewGuid().ToString("N"));
		protected readonly ToadHost.ToadHost Toad;
		protected ToadTest() {
			Directory.CreateDirectory(Dir);
			Toad = new ToadHost.ToadHost(Dir);
		}
		public void Dispose() {
			Toad.Dispose();
			try { Directory.Delete(Dir, true); } catch {}
		}
	}
}
