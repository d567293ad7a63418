/*
 * Pads a menu string of the form "caption<tab>shortcut" with spaces, so the shortcut lines up
 * within a given pixel width for the given font. The string is split at the first tab. The text is
 * measured with TextRenderer on a screen graphics object, and the free width is divided by the
 * width of one space.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SytaFen.Utils
{
    public class MenuAlignCalculator
    {
        public static string AlignSingleMenu(
            string FontName,
            float FontSize,
            int MenuWidth,
            string MenuText,
            bool AlignRight
        )
        {
            int SeparatorPos = MenuText.IndexOf('\t');
            if (SeparatorPos == -1)
            {
                // no padding needed
                return MenuText;
            }

            // A zero window handle gives a graphics object for the screen, which is used only for
            // measuring.
            Graphics gfx = Graphics.FromHwnd(IntPtr.Zero);
            Font font = new Font(FontName, FontSize);
            string MenuCaption = MenuText.Substring(0, SeparatorPos);
            string MenuShortcut = MenuText.Substring(SeparatorPos + 1);

            // This affects measuring only. The result is rebuilt from the caption and shortcut.
            MenuText = MenuText.Replace('\t', ' ');
            // The difference between two spaces and one cancels the fixed padding that
            // TextRenderer adds to every measurement.
            int MinimumWhitespaceWidth = TextRenderer.MeasureText(gfx, "  ", font).Width - TextRenderer.MeasureText(gfx, " ", font).Width;
            double WhitespaceWidth = MenuWidth;
            // AlignRight subtracts the whole text, so the shortcut ends near MenuWidth. Otherwise
            // only the caption is subtracted, so the shortcut starts near MenuWidth.
            if (AlignRight)
            {
                WhitespaceWidth -=
                    TextRenderer.MeasureText(gfx, MenuText, font).Width;
            }
            else
            {
                WhitespaceWidth -=
                    TextRenderer.MeasureText(gfx, MenuCaption, font).Width;
            }
            // Example: width 200, caption 60 pixels, space 4 pixels gives 140 / 4 = 35 spaces. A
            // negative result is raised to 1 below.
            int NumSpaces = (int)Math.Round(WhitespaceWidth / MinimumWhitespaceWidth);
            if (NumSpaces < 1) NumSpaces = 1;

            font.Dispose();
            gfx.Dispose();

            return MenuCaption + new string(' ', NumSpaces) + MenuShortcut;
        }

    }
}
