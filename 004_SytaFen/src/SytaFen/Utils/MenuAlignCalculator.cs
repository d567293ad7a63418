using System;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace SytaFen.Utils {
    public class MenuAlignCalculator {

        /// <summary>
        /// Widens the tab into spaces so the text after it lines up at MenuWidth pixels. spaceWidth is
        /// the width one space adds. For example, 100 px left with 4 px per space gives 25 spaces;
        /// at least one is always inserted.
        /// </summary>
        static public string AlignSingleMenu(String FontName, float FontSize,  int MenuWidth, string MenuText, bool AlignRight) {
            int tabsplitter = MenuText.IndexOf('\t');

            if (tabsplitter == -1) {
                return MenuText;
            }

            Graphics grfx = Graphics.FromHwnd(new IntPtr(0));
            Font TheFont = new System.Drawing.Font(FontName, FontSize);

            string leftText = MenuText.Substring(0, tabsplitter);
            string rightText = MenuText.Substring(tabsplitter + 1);

            MenuText = MenuText.Replace('\t', ' ');

            int spaceWidth = TextRenderer.MeasureText(grfx, "  ", TheFont).Width - TextRenderer.MeasureText(grfx, " ", TheFont).Width;

            double sofar = MenuWidth;

            if (AlignRight) {
                sofar -= TextRenderer.MeasureText(grfx, MenuText, TheFont).Width;
            } else {
                sofar -= TextRenderer.MeasureText(grfx, leftText, TheFont).Width;
            }

            int add = (int)Math.Round(sofar / spaceWidth);

            if (add < 1) add = 1;

            TheFont.Dispose();
            grfx.Dispose();

            return leftText + (new string(' ', add)) + rightText;
        }
    }
}
