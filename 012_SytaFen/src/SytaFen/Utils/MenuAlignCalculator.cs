/*
 * Pads a menu caption of the form "left<TAB>right" with spaces so the right part lands near a
 * given pixel width. The width of one space and of the caption text are measured with the screen's
 * graphics and the requested font.
 */
using System;
using System.Windows.Forms;
using System.Security.Principal;
using System.Drawing;

namespace SytaFen.Utils
{
  public class MenuAlignCalculator
  {
    /// <summary>
    /// Format menu text
    /// </summary>
    /// <param name="FontName">Menu Font Name</param>
    /// <param name="FontSize">Menu Font Size</param>
    /// <param name="MenuWidth">Menu Width</param>
    /// <param name="MenuText">Menu Text</param>
    /// <param name="AlignRight">Align 2 columns to right mode</param>
    public static string AlignSingleMenu(string FontName, float FontSize,
                                      int MenuWidth, 
                                      string MenuText, bool AlignRight)
    {
      int nTabPos;
      nTabPos = MenuText.IndexOf('\t');
      if (nTabPos == -1)
        return(MenuText);

      // A null window handle gives a Graphics for the whole screen, which is enough for measuring
      // text without any real menu window.
      System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd(new System.IntPtr(0));

      int nSpaceWidth, nResult;
      double dTextLen;
      Font MenuFont = new Font(FontName, FontSize);

      string sLeftText = MenuText.Substring(0, nTabPos);
      string sRightText = MenuText.Substring(nTabPos + 1);
      MenuText = MenuText.Replace('\t', ' ');

      // Measuring two spaces minus one space cancels whatever fixed padding MeasureText adds to
      // every string, leaving the true width of a single space.
      nSpaceWidth = TextRenderer.MeasureText(graphics, "  ", MenuFont).Width - 
                          TextRenderer.MeasureText(graphics, " ", MenuFont).Width;

      dTextLen = MenuWidth;
      // Without right alignment only the left text is subtracted. With it, the whole caption with
      // the tab turned into a space is subtracted. Example: MenuWidth 200, left text 80 px, space
      // 4 px gives round(120 / 4) = 30 spaces.
      if (AlignRight == false)
        dTextLen -= TextRenderer.MeasureText(graphics, sLeftText, MenuFont).Width;
      else
        dTextLen -= TextRenderer.MeasureText(graphics, MenuText, MenuFont).Width;
      nResult = (int)Math.Round(dTextLen / nSpaceWidth);

      // When the text already fills or overflows MenuWidth, one space is still kept so the two
      // columns never touch.
      if (nResult < 1)
        nResult = 1;

      MenuFont.Dispose();
      graphics.Dispose();
      return (sLeftText + new string(' ', nResult) + sRightText);
    }

  }
}
