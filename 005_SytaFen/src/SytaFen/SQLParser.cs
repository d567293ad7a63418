/*
 * Splits SQL text into tokens one at a time. SQLParser keeps the text and a single Token that Next
 * overwrites in place, starting from the end of the previous token. A Token is only a position,
 * length and type over the parser's text, so Text and UnquotedText slice the current SQL. To keep
 * a result after the next call, copy it with the Token(Token) constructor. The database kind
 * chooses the identifier delimiter and whether strings use MySQL backslash escapes.
 */
using System;

namespace SytaFen
{
  public class Token
  {
    private SQLParser parser;

    public int pos;
    public int length;
    public TokenType type;

    public Token(SQLParser parser)
    {
      this.parser = parser;
      type = TokenType.Eof;
    }

    /// <summary>
    /// Snapshot of another token's state, taken before Next changes the parser's shared Token.
    /// </summary>
    public Token(Token other)
      : this(other.parser)
    {
      pos = other.pos;
      length = other.length;
      type = other.type;
    }

    /// <summary>
    /// Case-insensitive match against the token's text, so "select" equals SELECT.
    /// </summary>
    public bool IsEqv(string s)
    {
      return string.Compare(s, this.Text, true) == 0;
    }

    public string Text
    {
      get { return parser.SQL.Substring(pos, length); }
    }

    public string UnquotedText
    {
      get
      {
        switch (type)
        {
          case TokenType.DelimIdent:
          case TokenType.String:
            // Strips one character from each end, and the N of an N'...' string; an unterminated
            // string or delimiter at end of input gives a wrong slice or throws when length is 1.
            int n = (parser.SQL[pos] == 'N') ? 1 : 0;
            return parser.SQL.Substring(pos + 1 + n, length - 2 - n);
          case TokenType.Comment:
            return parser.SQL.Substring(pos + 2, length - ((parser.SQL[pos] == '-') ? 2 : 4));
          default:
            return Text;
        }
      }
    }

    public int EndPos
    {
      get { return pos + length; }
    }
  }

  public class SQLParser
  {
    DbType dbType;
    public string SQL;
    public Token Token;

    /// <summary>
    /// Starts as an empty Eof token at position 0, so the first Next scans from the start of the
    /// text.
    /// </summary>
    public SQLParser(string SQL, DbType dbType)
    {
      this.SQL = SQL;
      this.dbType = dbType;
      this.Token = new Token(this);
    }

    /// <summary>
    /// With no database kind, Oracle rules apply: identifiers are delimited by '"' and '' escapes a
    /// quote.
    /// </summary>
    public SQLParser(string SQL)
      : this(SQL, DbType.dbOracle)
    {
    }

    public bool IsSpaceChar(char c)
    {
      // Every control character counts as whitespace, not only spaces, tabs and newlines.
      return (c <= ' ');
    }

    public bool IsIdentChar(char c)
    {
      // Digits are allowed here, but Next checks for digits first on a token's opening character,
      // so identifiers never start with one.
      return c == '_' || (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') ||
        c == '@' || c == '#' || c == '$' || (c >= 128 && c <= 255) || IsDigitChar(c);
    }

    public bool IsDigitChar(char c)
    {
      return c >= '0' && c <= '9';
    }

    public bool IsHexDigitChar(char c)
    {
      return IsDigitChar(c) || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
    }

    /// <summary>
    /// Scans from the end so each insert doesn't shift the characters still to be checked. O'Brien
    /// becomes 'O''Brien', and null becomes two quotes.
    /// </summary>
    public string StrToSQL(string s)
    {
      if (s == null)
      {
        return "''";
      }
      for (int i = s.Length - 1; i >= 0; i--)
      {
        if (s[i] == '\'')
        {
          s = s.Insert(i, "'");
        }
      }
      return "'" + s + "'";
    }

    /// <summary>
    /// Zero-based line of offset p, counted as the newlines before it; for "a\nb", p = 2 gives 1.
    /// Offsets past the end are clamped to the length.
    /// </summary>
    public int LineFromPos(int p)
    {
      int n = 0;
      if (p > SQL.Length)
      {
        p = SQL.Length;
      }
      for (p--; p >= 0; p--)
      {
        if (SQL[p] == '\n')
        {
          n++;
        }
      }
      return n;
    }

    public int CurentLine
    {
      get
      {
        return LineFromPos(Token.pos);
      }
    }

    /// <summary>
    /// Skips whitespace after the previous token, then reads one token and sets its type and
    /// length. At the end of the input the type is Eof and the length is 0.
    /// </summary>
    public TokenType Next()
    {
      Token.pos += Token.length;
      Token.length = 0;

      int l = SQL.Length;
      while (Token.pos < l && IsSpaceChar(SQL[Token.pos]))
      {
        Token.pos++;
      }
      Token.type = TokenType.Eof;
      if (Token.pos >= l)
      {
        return Token.type;
      }

      int p = Token.pos;
      char c = SQL[p++];
      // An N' prefix is read as a string. If that quote is the last character, Eof is returned
      // with length 0.
      if (c == 'N' && p < l && SQL[p] == '\'')
      { // NCHAR string
        p++;
        if (p == l)
        {
          return Token.type;
        }
        c = '\'';
      }
      // A '"' opens a delimited identifier for every kind, besides the kind's own delimiter. A
      // doubled closing delimiter stays inside, so "a""b" is one token, and an unclosed one runs
      // to the end.
      if (c == dbType.Delimiter() || c == '"')
      { // delimited ident
        char endDelim = (c == '[' ? ']' : c);
        for (; p < l; p++)
        {
          if (SQL[p] == endDelim)
          {
            p++;
            if (p == l || SQL[p] != endDelim)
            {
              break;
            }
          }
        }
        Token.type = TokenType.DelimIdent;
      }
      else if (IsDigitChar(c))
      {
        // Only digit runs and 0x hex form numbers. In 1.5 the dot becomes a separate Symbol
        // between two Number tokens.
        if (c == '0' && p < l && (SQL[p] == 'x' || SQL[p] == 'X'))
        { // hex-decimal
          p++;
          while (p < l && IsHexDigitChar(SQL[p]))
          {
            p++;
          }
        }
        else
        {
          while (p < l && IsDigitChar(SQL[p]))
          {
            p++;
          }
        }
        Token.type = TokenType.Number;
      }
      else if (IsIdentChar(c))
      {
        for (; p < l && IsIdentChar(SQL[p]); p++) ;
        Token.type = TokenType.Ident;
      }
      else if (c == '\'')
      {
        while (p < l)
        {
          c = SQL[p++];
          if (c == '\'')
          {
            // Outside MySQL a doubled quote stays in the string, so 'it''s' is one token. MySQL
            // ends the string at the first quote and instead skips backslash-escaped quotes and
            // backslashes.
            if (dbType.IsMySQL() || p >= l || SQL[p] != '\'')
            {
              break;
            }
            p++;
          }
          else if (c == '\\' && dbType.IsMySQL() && p < l && (SQL[p] == '\'' || SQL[p] == '\\'))
          {
            p++;
          }
        }
        Token.type = TokenType.String;
      }
      else
      {
        Token.type = TokenType.Symbol;
        switch (c)
        {
          case '/':
            if (p < l && SQL[p] == '*')
            {
              Token.type = TokenType.Comment;
              // An unclosed block comment takes the rest of the text.
              for (p++; p < l - 1 && (SQL[p] != '*' || SQL[p + 1] != '/'); p++) ;
              if (p < l - 1)
              {
                p += 2;
              }
              else
              {
                p = l;
              }
            }
            break;
          case '-':
            if (p < l && SQL[p] == '-')
            {
              Token.type = TokenType.Comment;
              p++;
              // The line break is left out of the comment and is skipped as whitespace on the next
              // call.
              while (p < l && SQL[p] != '\n' && SQL[p] != '\r')
              {
                p++;
              }
            }
            break;
          case '!':
          case '<':
          case '>':
            // Pairs !=, <=, >= and <> here, and :: and || below; any other symbol is one
            // character.
            if (p < l && (SQL[p] == '=' || (SQL[p] == '>' && c == '<')))
            {
              p++;
            }
            break;
          case ':':
          case '|':
            if (p < l && SQL[p] == c)
            {
              p++;
            }
            break;
        }
      }

      Token.length = p - Token.pos;
      return Token.type;
    }
  }
}
