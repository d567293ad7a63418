using System;
using SytaFen;

namespace SQLPreprocessor
{
  [PluginInfo("SQL Preprocessor", aVersion: "1.0", aDescription: "Global defines pane; rewrites SQL before the host runs it")]
  public class SQLPreprocessorPlugin : IPlugin
  {
	// The manager creates a new plugin object on every run, so the one pane (and its registered
	// hook) is kept here.
	static SqlPreprocessorPane pane = null;

	public bool ExecutePlugin(ISytaFenant SytaFenant)
	{
	  if (pane == null || pane.IsDisposed)
		pane = new SqlPreprocessorPane(SytaFenant);
	  else
	  {
		IPane thisPane = SytaFenant.FindPane(pane.Handle);
		if (thisPane != null) thisPane.Activate();
	  }
	  return true;
	}
  }
}
