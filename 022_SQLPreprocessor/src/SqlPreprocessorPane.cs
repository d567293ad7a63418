/*
 * Preprocesses SQL text before execution. Directives are written inside comments that start with
 * '#' (define, undef, ifdef, ifndef, if, elseif, else, endif, include), and they control
 * conditional removal of text, variable and macro substitution and file inclusion. Global defines
 * are loaded from and saved to extension properties and edited through the bound grid. Each
 * PrepareSQLCode run copies them into locVars, the scope that FindVar, Evaluate and SQLPreProcess
 * share. SQLPreProcess walks the tokens once, edits a copy of the text in place, and calls itself
 * for define bodies, macro arguments, macro bodies and included files; messages go to the
 * read-only log, and errors can block execution.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using System.IO;
using SytaFen;

namespace SQLPreprocessor
{

  public partial class SqlPreprocessorPane : PaneForm, IsaExtensionEvents
  {

	/// <summary>
	/// Loads global defines stored as a count plus 1-based nameN/valueN extension properties; a
	/// count that does not parse loads nothing, and null names are skipped.
	/// </summary>
	public SqlPreprocessorPane(ISytaFenant SytaFenant)
	  : base()
	{
	  InitializeComponent();
	  Init(SytaFenant, PaneDock.panDockRight);

	  int count;
	  if (int.TryParse(SytaFenant.GetExtPropValue("sqlpreprocessor", "count"), out count))
	  {
		for (int i = 1; i <= count; i++)
		{
		  var name = SytaFenant.GetExtPropValue("sqlpreprocessor", "name" + i);
		  if (name != null)
		  {
			Vars.Add(new VarData()
			{
			  Name = name,
			  Value = SytaFenant.GetExtPropValue("sqlpreprocessor", "value" + i)
			});
		  }
		}
	  }
	  varDataBindingSource.DataSource = Vars;

	  // The log starts out showing the bundled documentation; PrepareSQLCode clears it on each
	  // run.
	  memoLog.Rtf = Properties.Resources.PreprocessorDoc;
	}

	/// <summary>
	/// Saves the global defines back in the same 1-based layout the constructor reads.
	/// </summary>
	protected override void OnHandleDestroyed(EventArgs e)
	{
	  SytaFenant.SetExtPropValue("sqlpreprocessor", "count", Vars.Count.ToString());
	  for (int i = 0; i < Vars.Count; i++)
	  {
		SytaFenant.SetExtPropValue("sqlpreprocessor", "name" + (i + 1), Vars[i].Name);
		SytaFenant.SetExtPropValue("sqlpreprocessor", "value" + (i + 1), Vars[i].Value);
	  }

	  base.OnHandleDestroyed(e);
	}

	/// <summary>
	/// Errors set hasErrors before the suppression check, so errors inside macro bodies still count
	/// toward blocking execution even though they are not shown. Line numbers arrive 0-based and
	/// are shown 1-based.
	/// </summary>
	private void LogMessage(string msg, LogType msgType, int? line = null)
	{
	  if (msgType == LogType.Error) hasErrors = true;
	  if (supressLogging > 0) return;
	  if (supressLogLine > 0) line = null;

	  memoLog.SelectionStart = memoLog.TextLength;
	  memoLog.SelectionLength = 0;

	  if (!String.IsNullOrWhiteSpace(memoLog.Text)) memoLog.AppendText(Environment.NewLine);
	  var prefix = String.Empty;
	  if (line.HasValue)
	  {
		memoLog.SelectionColor = Color.Gray;
		prefix = "line " + (line + 1) + ":";
	  }
	  // The prefix is padded to 12 columns, so messages without a line number still line up with
	  // those that have one.
	  memoLog.AppendText(prefix.PadRight(12));

	  switch (msgType)
	  {
		case LogType.Warning: memoLog.SelectionColor = Color.Maroon; break;
		case LogType.Error: memoLog.SelectionColor = Color.Red; break;
		default: memoLog.SelectionColor = Color.Black; break;
	  }

	  memoLog.AppendText(msg);
	  memoLog.ScrollToCaret();
	}

	/// <summary>
	/// Vars holds the global defines shown in the grid. locVars is the scope that lookups use: a
	/// copy of Vars for each run, replaced by the parameter list while a macro body is expanded.
	/// </summary>
	readonly List<VarData> Vars = new List<VarData>();
	List<VarData> locVars = null;

	/// <summary>
	/// Matches on Ident, the name without its parameter list, so a call such as MAX(1,2) finds a
	/// define named MAX(a,b). Needs locVars, which PrepareSQLCode sets.
	/// </summary>
	private VarData FindVar(Token tkn)
	{
	  return locVars.Find(x => tkn.IsEqv(x.Ident));
	}

	private VarData FindVar(SQLParser parser)
	{
	  return FindVar(parser.Token);
	}

	/// <summary>
	/// Advances and returns a copy of the next token; when that token is '(' it returns the token
	/// inside instead and steps over one more, expected to be ')'.
	/// </summary>
	private Token GetTokenInBracket(SQLParser parser)
	{
	  bool enclosed = parser.Next() == TokenType.Symbol && parser.Token.Text == "(";
	  if (enclosed) parser.Next();
	  Token result = new Token(parser.Token);
	  if (enclosed) parser.Next();
	  return result;
	}

	/// <summary>
	/// A defined variable yields its value, a string its unquoted text, and any other identifier or
	/// number its own text; other tokens throw unless the branch is only being skipped.
	/// </summary>
	private string GetOperand(SQLParser parser, bool skipEval)
	{
	  var v = FindVar(parser);
	  if (v != null) return v.Value ?? String.Empty;
	  else if (parser.Token.type == TokenType.String) return parser.Token.UnquotedText;
	  else if (parser.Token.type == TokenType.Ident || parser.Token.type == TokenType.Number) return parser.Token.Text;
	  else if (skipEval) return ""; else throw new Exception(String.Format("Preprocessor variable {0} not found", parser.Token.Text));
	}

	/// <summary>
	/// Recursive descent over a directive expression, entered with the parser on the token before
	/// the first operand. AND binds tighter than OR: an AND operand is parsed at level 1, which
	/// returns on reaching OR and leaves that token for the level-0 caller. skipEval marks a
	/// short-circuited branch that is parsed but not evaluated, so unknown names raise no error
	/// there.
	/// </summary>
	private bool Evaluate(SQLParser parser, bool inBracket = false, int level = 0, bool skipEval = false)
	{
	  bool result = false;

	  parser.Next();
	  bool not = parser.Token.IsEqv("NOT");
	  if (not) parser.Next();

	  // A bracketed group is parsed with inBracket set; the ')' that ends it is returned through
	  // every nested level and consumed by the Next below.
	  if (parser.Token.Text == "(") result = Evaluate(parser, inBracket: true, skipEval: skipEval);
	  else
	  {
		switch (parser.Token.Text.ToLower())
		{
		  case "dbversion":
		  case "dbver":
			var tknv = GetTokenInBracket(parser);
			if (!skipEval)
			{
			  if (tknv.type != TokenType.String) throw new Exception("Parameter must be string constant");
			  var svn = tknv.UnquotedText;
			  int p = svn.IndexOf('.');
			  // A version 'major.minor' becomes major << 16 | minor, so '3.1' gives 196609 and '4'
			  // gives 262144; the result is compared with the server version.
			  long v = (p < 0) ? ((long)int.Parse(svn)) << 16 : ((long)int.Parse(svn.Substring(0, p))) << 16 | int.Parse(svn.Substring(p + 1));
			  result = SytaFenant.Connection.ServerVsn >= v;
			}
			break;

		  case "defined":
			var tknd = GetTokenInBracket(parser);
			switch (tknd.type)
			{
			  case TokenType.Ident: result = !skipEval && FindVar(tknd) != null; break;
			  default: throw new Exception("Not valid identifier");
			}
			break;

		  default:
			var op1 = GetOperand(parser, skipEval);
			parser.Next();
			var cmp = parser.Token.Text;
			parser.Next();
			var op2 = GetOperand(parser, skipEval);

			// '=' and '<>' compare the operands as text; the ordering operators parse both sides
			// as int and throw if either is not a number.
			if (!skipEval)
			  switch (cmp)
			  {
				case "=": result = (op1 == op2); break;
				case "<>": result = (op1 != op2); break;
				case ">": result = (int.Parse(op1) > int.Parse(op2)); break;
				case "<": result = (int.Parse(op1) < int.Parse(op2)); break;
				case ">=": result = (int.Parse(op1) >= int.Parse(op2)); break;
				case "<=": result = (int.Parse(op1) <= int.Parse(op2)); break;
				default: throw new Exception(String.Format("Unsupported comparision operator '{0}'", cmp));
			  }
			break;
		}
	  }
	  if (not && !skipEval) result = !result;

	  parser.Next();
	  while (parser.Token.type != TokenType.Eof)
	  {
		switch (parser.Token.Text.ToLower())
		{
		  case ")": if (!inBracket) throw new Exception("Unexpected bracket"); else return result;

		  // The right operand is skipped when result is already false; combining with result keeps
		  // false AND anything false.
		  case "and": result = Evaluate(parser, inBracket, level: 1, skipEval: (!result || skipEval)) && result; break;

		  case "or":
			// Inside an AND operand, OR ends the term. At level 0 the right side takes the rest of
			// the chain and is skipped when result is already true.
			if (level != 0) return result;
			result = Evaluate(parser, inBracket, level, (result || skipEval)) || result;
			break;

		  default:
			throw new Exception(String.Format( "Unsupported logical operator '{0}'", parser.Token.Text));
		}
	  }
	  return result;
	}

	/// <summary>
	/// Returns sql unchanged when the pane is inactive, and an empty string when errors occurred
	/// and blocking is checked. The list copy lets directives add or remove variables for this run
	/// without changing the global list.
	/// </summary>
	public string PrepareSQLCode(string sql, SQLCodeAction sqlTask)
	{
	  memoLog.Clear();
	  hasErrors = false;
	  if (!chbActive.Checked) return sql;
	  locVars = new List<VarData>(Vars);
	  sql = SQLPreProcess(sql);
	  if (chbNotExecOnErrors.Checked && hasErrors) 
	  {
		LogMessage("Execution of SQL code is blocked due to preprocessor errors.", LogType.Warning, null);
		return String.Empty;
	  }
	  return sql;
	}

	/// <summary>
	/// supressLogging hides messages while macro bodies expand; supressLogLine drops line numbers
	/// while arguments, parsed as separate strings, are processed. Both are counters so nesting
	/// works.
	/// </summary>
	private int supressLogging = 0, supressLogLine = 0;
	private bool hasErrors = false;

	/// <summary>
	/// Overwrites with spaces instead of removing, keeping the buffer length so later original
	/// positions plus offset still point at the right text.
	/// </summary>
	private static void ClearText(StringBuilder buf, int pos, int length)
	{
	  while (length > 0 && pos < buf.Length)
	  {
		buf[pos] = ' '; pos++; length--;
	  }
	}

	/// <summary>
	/// pos is in original-text coordinates; offset holds the total growth from earlier
	/// replacements. Replacing 5 characters with 12 adds 7 to offset.
	/// </summary>
	private static void ReplaceText(StringBuilder buf, int pos, int length, String newText, ref int offset)
	{
	  int p = pos + offset;
	  buf.Remove(p, length);
	  buf.Insert(p, newText);
	  offset += (newText.Length - length);
	}

	/// <summary>
	/// levelStack is the current conditional nesting depth. skippingLevel is the depth at which a
	/// false branch began, or 0 when not skipping. ifStateStack holds, for each evaluated level,
	/// whether one of its branches has been taken; levels opened while skipping push nothing.
	/// </summary>
	private String SQLPreProcess(String sql)
	{
	  SQLParser parser = new SQLParser(sql, SytaFenant.Connection.DBType);
	  StringBuilder resultSql = new StringBuilder(sql);
	  int offset = 0;

	  VarData vd;
	  int skippingLevel = 0, levelStack = 0;
	  var ifStateStack = new Stack<bool>();

	  while (parser.Next() != TokenType.Eof)
	  {
		// While skipping, every token except a comment is blanked; directive comments still run,
		// so nested conditionals keep the depth count right.
		if (skippingLevel > 0 && parser.Token.type != TokenType.Comment) ClearText(resultSql, parser.Token.pos + offset, parser.Token.length); else
		switch (parser.Token.type)
		{
		  case TokenType.Comment:
			var comment = parser.Token.UnquotedText;
			// Only comments whose text starts with '#' are directives; other comments stay in the
			// output.
			if (!comment.StartsWith("#")) break;

			try
			{
			  // The directive is parsed on its own, so positions in cmdPreproc are relative to the
			  // comment text.
			  SQLParser cmdPreproc = new SQLParser(comment.Substring(1));
			  if (cmdPreproc.Next() == TokenType.Ident)
			  {
				var cmd = cmdPreproc.Token.Text.ToLower();
				switch (cmd)
				{
				  case "def":
				  case "define":
					{
					  if (skippingLevel > 0) break;
					  if (cmdPreproc.Next() != TokenType.Ident)
					  {
						LogMessage(cmd.ToUpper() + " directive must have single identifier parameter", LogType.Error);
						break;
					  }

					  // A redefined variable gets a new entry, so a global define keeps its value.
					  vd = FindVar(cmdPreproc);
					  if (vd != null) locVars.Remove(vd);
					  vd = new VarData();
					  locVars.Add(vd);

					  // The name spans from the identifier to the start of the body, so a
					  // parameter list such as '(a,b)' becomes part of the name.
					  var macroPos = cmdPreproc.Token.pos;
					  cmdPreproc.Next();
					  if (cmdPreproc.Token.IsEqv("("))
					  {
						while (cmdPreproc.Next() != TokenType.Eof && !cmdPreproc.Token.IsEqv(")")) ;
						cmdPreproc.Next();
					  }
					  vd.Name = cmdPreproc.SQL.Substring(macroPos, cmdPreproc.Token.pos - macroPos).Trim();
					  if (cmdPreproc.Token.type == TokenType.Eof) vd.Value = String.Empty;
					  else vd.Value = SQLPreProcess(cmdPreproc.SQL.Substring(cmdPreproc.Token.pos).Trim());
					  LogMessage("Define variable '" + vd.Name + "'", LogType.Info, parser.CurentLine);
					  break;
					}

				  case "undef":
				  case "undefine":
					if (skippingLevel > 0) break;
					if (cmdPreproc.Next() == TokenType.Ident)
					{
					  vd = FindVar(cmdPreproc); if (vd != null)
					  {
						LogMessage("Undefine variable '" + vd.Name + "'", LogType.Info, parser.CurentLine);
						locVars.Remove(vd);
					  }
					}
					else LogMessage(cmd.ToUpper() + " directive must have single identifier parameter", LogType.Error);
					break;

				  case "ifdef":
					{
					  // Depth is counted even while skipping, so the matching endif can be found.
					  levelStack++;
					  if (skippingLevel == 0)
					  {
						bool state = cmdPreproc.Next() == TokenType.Ident && FindVar(cmdPreproc) != null;
						ifStateStack.Push(state);
						if (!state) skippingLevel = levelStack;
					  }
					  break;
					}

				  case "ifndef":
					{
					  levelStack++;
					  if (skippingLevel == 0)
					  {
						// A missing identifier counts as not defined, so the branch is taken.
						bool state = cmdPreproc.Next() != TokenType.Ident || FindVar(cmdPreproc) == null;
						ifStateStack.Push(state);
						if (!state) skippingLevel = levelStack;
					  }
					  break;
					}

				  case "if":
					{
					  levelStack++;
					  if (skippingLevel == 0)
					  {
						bool state;
						try
						{
						  state = Evaluate(cmdPreproc);
						  LogMessage("Evaluate expression: " + state, LogType.Info, parser.CurentLine);
						}
						catch (Exception exError)
						{
						  // A failed expression is logged as an error and its branch is skipped.
						  state = false;
						  LogMessage("Evaluation error: " + exError.Message, LogType.Error, parser.CurentLine);
						}

						ifStateStack.Push(state);
						if (!state) skippingLevel = levelStack;
					  }
					  break;
					}

				  case "else":
					// A taken branch ends here. A skipped branch resumes only if skipping began at
					// this depth, this level pushed state (it was evaluated, not nested in a
					// skipped parent) and no earlier branch was taken.
					if (skippingLevel == 0) skippingLevel = levelStack;
					else if (skippingLevel == levelStack && levelStack == ifStateStack.Count && !ifStateStack.Peek()) skippingLevel = 0;
					break;

				  case "elseif":
					// Same rules as else, but the condition must also hold; a true result marks
					// the level as taken, so any later else or elseif is skipped.
					if (skippingLevel == 0) skippingLevel = levelStack;
					else
					{
					  try
					  {
						if (skippingLevel == levelStack && levelStack == ifStateStack.Count && !ifStateStack.Peek())
						{
						  bool work = Evaluate(cmdPreproc);
						  LogMessage("Evaluate expression: " + work, LogType.Info, parser.CurentLine);
						  if (work)
						  {
							skippingLevel = 0; 
							ifStateStack.Pop(); 
							ifStateStack.Push(true);
						  }
						}
					  }
					  catch (Exception exError)
					  {
						LogMessage("Evaluation error: " + exError.Message, LogType.Error, parser.CurentLine);
					  }
					}
					break;

				  case "endif":
					// Skipping stops only if it began at the closed level or deeper, and state is
					// popped only if this level pushed one. Example: a false outer if at depth 1
					// with a nested ifdef keeps skipping at the inner endif and stops at the outer
					// one.
					levelStack--;
					if (skippingLevel > levelStack) skippingLevel = 0;
					if (levelStack < ifStateStack.Count) ifStateStack.Pop();
					break;

				  case "include":
					if (skippingLevel > 0) break;
					// A relative file name resolves against the process's current directory.
					// Failures are logged as warnings, which do not set hasErrors.
					if (cmdPreproc.Next() == TokenType.String)
					{
					  var fileName = cmdPreproc.Token.UnquotedText;
					  try
					  {
						using (StreamReader sreader = new StreamReader(fileName, true) /* UFT-8 + BOM */)
						{
						  LogMessage("Including file '" + fileName + "'", LogType.Info, parser.CurentLine);
						  var incSql = sreader.ReadToEnd();
						  // The included text is preprocessed in the shared scope, so its defines
						  // stay visible after the include.
						  incSql = SQLPreProcess(incSql);
						  ReplaceText(resultSql, parser.Token.pos, parser.Token.length, incSql, ref offset);
						  // The directive token is moved to its end with zero length, so the
						  // ClearText below does not blank the inserted text.
						  parser.Token.pos = parser.Token.EndPos; parser.Token.length = 0;
						  LogMessage("File '" + fileName + "' successfully", LogType.Info);
						}
					  }
					  catch (Exception exError)
					  {
						LogMessage("Failed include file '" + fileName + "': " + exError.Message, LogType.Warning, parser.CurentLine);
					  }
					}

					break;

				  default: LogMessage("Invalid preprocessor directive '" + cmd + "'", LogType.Error, parser.CurentLine); break;

				} // switch
			  }

			  // The directive comment itself is blanked in the output.
			  ClearText(resultSql, parser.Token.pos + offset, parser.Token.length);
			}
			catch (Exception rex)
			{
			  LogMessage("Enexpected error '" + rex.Message + "'", LogType.Error, parser.CurentLine);
			}

			break;

		  case TokenType.Ident:
			// An identifier in active text that names a variable in scope is replaced by its
			// value; unknown identifiers stay as they are.
			vd = FindVar(parser);
			if (vd == null) break;
			try
			{
			  var macroPos = parser.Token.pos;
			  String macroData = vd.Value ?? String.Empty;

			  // A null list means a plain variable; otherwise this is a macro and its call
			  // arguments follow.
			  var arglist = vd.GetParams();
			  if (arglist != null)
			  {
				// This is macro, first parse parameters of call
				parser.Next();
				if (!parser.Token.IsEqv("(")) throw new Exception("parameters are expected.");

				var param = new List<VarData>();
				// deph counts nested brackets inside the arguments. A top-level ',' or the closing
				// ')' (deph drops to -1) ends one argument: the original text since lastPos,
				// preprocessed in the current scope.
				int deph = 0;
				int lastPos = parser.Token.EndPos;
				while (deph >= 0)
				{
				  switch (parser.Next())
				  {
					case TokenType.Eof: throw new Exception("Enexpected and of text");
					case TokenType.Symbol:
					  var delim = parser.Token.Text;
					  if (delim == "(") deph++;
					  if (delim == ")") deph--;
					  if (delim == "," || deph < 0)
					  {
						// Too many arguments fail here, and too few fail after the loop.
						if (param.Count == arglist.Count) throw new Exception("Number of parameters does not match.");
						var varData = new VarData();
						varData.Name = arglist[param.Count];
						supressLogLine++;
						try { varData.Value = SQLPreProcess(parser.SQL.Substring(lastPos, parser.Token.pos - lastPos).Trim()); }
						finally { supressLogLine--; }
						param.Add(varData);
						lastPos = parser.Token.EndPos;
					  }
					  break;
				  }
				} // while
				if (param.Count != arglist.Count) throw new Exception("Number of parameters does not match.");

				// Only the parameters are visible while the body expands; globals were already
				// substituted when the macro was defined.
				var savedList = locVars;
				supressLogging++;
				try
				{
				  locVars = param; // temporary kill the global scope and use parameters scope
				  macroData = SQLPreProcess(macroData);
				}
				finally
				{
				  locVars = savedList;
				  supressLogging--;
				}

			  }
			  LogMessage("Substitute macro '" + vd.Ident + "'", LogType.Info, parser.CurentLine);
			  // The replaced span runs from the identifier to the current token: the identifier
			  // itself for a variable, or the closing ')' for a macro. Example: define MAX(a,b) as
			  // a>b, and the call MAX(1,2) becomes 1>2.
			  ReplaceText(resultSql, macroPos, (parser.Token.EndPos) - macroPos, macroData, ref offset);
			}
			catch (Exception rex)
			{
			  // On error the call text is left unreplaced.
			  LogMessage("Macro '" + vd.Name + "' error: " + rex.Message + "'", LogType.Error, parser.CurentLine);
			}
			break;
		}
	  } // while (parser not end)
	  return resultSql.ToString();
	}

	/// <summary>
	/// One define: Name may carry a parameter list such as 'MAX(a,b)', and Value is the body as
	/// preprocessed at define time.
	/// </summary>
	private class VarData
	{
	  public string Name { get; set; }
	  public string Value { get; set; }

	  /// <summary>
	  /// The name up to '(', or empty when Name is null.
	  /// </summary>
	  internal string Ident
	  {
		get
		{
		  if (Name == null) return String.Empty;
		  int p = Name.IndexOf('(');
		  return (p < 0) ? Name : Name.Substring(0, p);
		}
	  }

	  /// <summary>
	  /// Reads the names between the brackets, so 'MAX(a,b)' gives a and b. Returns null without
	  /// '(' and throws on a non-identifier or a separator other than ',' or ')'.
	  /// </summary>
	  public List<string> GetParams()
	  {
		int p = Name.IndexOf('(');
		if (p < 0) return null;

		var parser = new SQLParser(Name.Substring(p));
		parser.Next();
		var result = new List<string>();
		while (parser.Next() != TokenType.Eof)
		{
		  if (parser.Token.type != TokenType.Ident) throw new Exception("Invalid macro argument");
		  result.Add(parser.Token.Text);
		  parser.Next(); if (parser.Token.IsEqv(")")) break;
		  if (!parser.Token.IsEqv(",")) throw new Exception("Unexpected separator");
		}
		return result;
	  }
	}

	/// <summary>
	/// Only Error sets hasErrors; Warning and Info are only shown, in maroon and black.
	/// </summary>
	private enum LogType { Info, Error, Warning }

  }
}
