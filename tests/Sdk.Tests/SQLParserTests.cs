/*
 * Tokenizes SQL with SQLParser for a given dialect and compares each token's type and text: T-SQL
 * brackets, doubled quotes, hex numbers and comments, MySQL backticks and backslash escapes, and
 * an N'' string's unquoted text.
 */
using System.Collections.Generic;
using SytaFen;
using Xunit;

public class SQLParserTests
{
    static List<string> Tokens(string sql, DbType dbType)
    {
        var parser = new SQLParser(sql, dbType);
        var list = new List<string>();
        // Next returns the new token's type; Eof ends the loop unrecorded, and whitespace gives no
        // entry, as the expected lists show.
        while (parser.Next() != TokenType.Eof)
            list.Add(parser.Token.type + ":" + parser.Token.Text);
        return list;
    }

    [Fact]
    public void TokenizesTSql()
    {
        Assert.Equal(new[] { "Ident:select", "DelimIdent:[my col]", "Symbol:,", "String:'it''s'", "Symbol:,",
                             "Number:0x1F", "Comment:/* c */", "Ident:from", "Ident:t", "Symbol:<>", "Number:42",
                             "Comment:-- end" },
                     Tokens("select [my col], 'it''s', 0x1F /* c */ from t <> 42 -- end", DbType.dbSqlServer));
    }

    [Fact]
    public void TokenizesMySqlStringsAndDelimiters()
    {
        // In MySQL the backslash escapes the quote, so 'x\'y' is one string.
        Assert.Equal(new[] { "DelimIdent:`a b`", "String:'x\\'y'", "Ident:z" },
                     Tokens("`a b` 'x\\'y' z", DbType.dbMySql));
        // In T-SQL the backslash does not escape: the string ends at the second quote.
        Assert.Equal(new[] { "String:'x\\'", "Ident:y", "String:' z'" }, Tokens("'x\\'y' z'", DbType.dbSqlServer));
    }

    [Fact]
    public void UnquotedTextOfNationalStringDropsPrefixAndQuotes()
    {
        var parser = new SQLParser("N'abc'", DbType.dbSqlServer);
        Assert.Equal(TokenType.String, parser.Next());
        Assert.Equal("abc", parser.Token.UnquotedText);
    }
}
