/*
 * Declares a dual COM interface for regular-expression matching: set a pattern, scan text for a
 * match count, then query matches by index.
 */
using System;
using System.Runtime.InteropServices;

namespace SytaFen
{
    [Guid("0AD3C225-E872-4921-92DF-21F75FC7E625")]
    [InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    public interface IRegularExpression
    {
        void SetExpression(string expr, bool ignoreCase);
        Int32 ScanText(String text);
        /// <summary>
        /// Reports where match idx starts in the scanned text and its length.
        /// </summary>
        void GetFound(int idx, out int pos, out int len);
        String GetReplace(int idx, String replaceTemplate);
    }
}
