/*
 * Exposes .NET Regex to COM as a stateful matcher: SetExpression stores the pattern, ScanText
 * stores its matches, and GetFound and GetReplace read those matches by zero-based index, so calls
 * must follow that order.
 */
using System.Text.RegularExpressions;
using System;
using System.Runtime.InteropServices;

namespace SytaFen
{

    [Guid("23215C19-A40A-4253-81C4-5EF0447F7532")]
    [ComVisible(true)]
    public class saRegExpr: IRegularExpression
    {
        private System.Text.RegularExpressions.Regex re;
        private System.Text.RegularExpressions.MatchCollection matches;

        public void SetExpression(string expr, bool ignoreCase)
        {
            // An invalid pattern makes the constructor throw, keeping the previous pattern.
            re = new System.Text.RegularExpressions.Regex(expr, (ignoreCase) ?
                System.Text.RegularExpressions.RegexOptions.IgnoreCase :
                System.Text.RegularExpressions.RegexOptions.None);
        }

        public int ScanText(string text)
        {
            if (re != null)
            {
                // Null is scanned as empty text, e.g. "a*" then yields one empty match.
                if (text == null)
                    text = string.Empty;

                matches = re.Matches(text);

                return matches.Count;
            }
            else
                return 0;
        }

        public void GetFound(int idx, out int pos, out int len)
        {
            // Before any scan this gives 0 and 0.
            if (matches != null)
            {
                Match match = matches[idx];
                pos = match.Index;
                len = match.Length;
            }
            else
            {
                pos = 0;
                len = 0;
            }
        }

        public string GetReplace(int idx, string replaceTemplate)
        {
            // Result expands $0, $1 and similar in the template, e.g. "<$0>" on match "ab" gives
            // "<ab>".
            return matches[idx].Result(replaceTemplate);
        }
    }
}
