/*
 * Pads a menu caption that contains a tab so that its text after the tab lands at a pixel
 * position. It measures with the given font on a screen graphics context and turns the leftover
 * width into a count of spaces, and it returns captions without a tab unchanged.
 */
namespace SytaFen.Utils
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public class MenuAlignCalculator
    {
        /// <summary>
        /// Only the first tab splits the caption, so any later tabs stay inside the right part.
        /// MenuWidth is in the same pixel units that TextRenderer returns.
        /// </summary>
        public static string AlignSingleMenu(string FontName, float FontSize, int MenuWidth, string MenuText, bool AlignRight)
        {
            int tabPos = MenuText.IndexOf('\t');
            if (tabPos == -1)
            {
                return MenuText;
            }
            Graphics graphics = Graphics.FromHwnd(new IntPtr(0));
            Font font = new Font(FontName, FontSize);
            string left = MenuText.Substring(0, tabPos);
            string right = MenuText.Substring(tabPos + 1);
            MenuText = MenuText.Replace('\t', ' ');

            // One space is measured as the difference between two spaces and one space, so that
            // padding TextRenderer adds to every measurement cancels out.
            int spaceWidth = TextRenderer.MeasureText(graphics, "  ", font).Width - TextRenderer.MeasureText(graphics, " ", font).Width;
            double remaining = MenuWidth;
            // With AlignRight the whole caption is subtracted, with the tab counted as a space, so
            // the right part ends near MenuWidth. Otherwise only the left part is subtracted, so
            // the right part starts near MenuWidth. Example: MenuWidth 200, a left part 120 px
            // wide and a 4 px space give round(80 / 4) = 20 spaces.
            if (AlignRight)
            {
                remaining -= TextRenderer.MeasureText(graphics, MenuText, font).Width;
            }
            else
            {
                remaining -= TextRenderer.MeasureText(graphics, left, font).Width;
            }
            int spaces = (int)Math.Round(remaining / spaceWidth);
            // At least one space is kept, so the two parts stay apart even when the text is
            // already wider than MenuWidth.
            if (spaces < 1)
            {
                spaces = 1;
            }
            font.Dispose();
            graphics.Dispose();
            return left + new string(' ', spaces) + right;
        }
    }
}
