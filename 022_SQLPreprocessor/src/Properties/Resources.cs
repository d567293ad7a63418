/*
 * Supplies the SQL Preprocessor pane's built-in help as an RTF string. Each read returns the same
 * literal.
 */
namespace SQLPreprocessor.Properties
{
  internal static class Resources
  {
	/// <summary>
	/// Help text the pane's log shows until the first run.
	/// </summary>
	internal static string PreprocessorDoc
	{
	  get
	  {
		// The verbatim string is RTF: \fs16 sets the size in half-points (8 pt), each \par ends a
		// line and {\b ...} groups make the directive names bold. Its backslashes are RTF control
		// words, not C# escapes.
		return @"{\rtf1\ansi\deff0{\fonttbl{\f0 Courier New;}}\fs16
{\b SQL Preprocessor}\par
Directives are comments starting with #: --#name ... or /*#name ... */.\par
Global defines (grid above) apply to every script; defines in a script last for that run only.\par
\par
{\b --#define} NAME value   (also #def) defines a variable\par
{\b --#define} M(a,b) a+b   defines a macro with parameters; use it as M(1,2)\par
{\b --#undef} NAME          (also #undefine) removes a define\par
{\b --#ifdef} NAME / {\b --#ifndef} NAME\par
{\b --#if} expression\par
{\b --#elseif} expression\par
{\b --#else}\par
{\b --#endif}\par
{\b --#include} 'file'      inserts the preprocessed file\par
\par
Expressions: a = b, a <> b, a < b, a > b, a <= b, a >= b (numbers),\par
and, or, not, ( ), defined(NAME), dbver('major.minor') (true when the server version is at least that).\par
\par
A defined name in the SQL text is replaced by its value.\par
Active: preprocess before each run. Do not execute on errors: an error stops the run.\par
}";
	  }
	}
  }
}
