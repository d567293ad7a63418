/*
 * Scans with a case-insensitive pattern, reads the second match's place and builds a $1
 * replacement of the first.
 */
using SytaFen;
using Xunit;

public class RegExprTests
{
    [Fact]
    public void FindsMatchesAndBuildsReplacement()
    {
        IRegularExpression re = new saRegExpr();
        re.SetExpression(@"(\w+)@example", true);
        Assert.Equal(2, re.ScanText("a ann@EXAMPLE b bob@example"));
        int pos, len;
        re.GetFound(1, out pos, out len);
        // Zero-based: bob starts at 16, and bob@example is 11 long.
        Assert.Equal(16, pos);
        Assert.Equal(11, len);
        Assert.Equal("<ann>", re.GetReplace(0, "<$1>"));
    }
}
