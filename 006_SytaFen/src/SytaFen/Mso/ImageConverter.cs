/*
 * Turns GDI+ bitmaps into COM picture objects for command bar button icons. It derives from AxHost
 * to reach that class's protected static picture conversion. CreateMask builds the matching mask
 * image. Both conversions return null on any failure.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using stdole;

namespace SytaFen.Mso
{
    public class ImageConverter : AxHost
    {
        /// <summary>
        /// Passes a null class id to AxHost; only the static helpers of this class are called in
        /// the code shown.
        /// </summary>
        public ImageConverter() : base(null)
        {
        }

        public static IPictureDisp ImageToIPicture(Image image)
        {
            try
            {
                return (IPictureDisp)AxHost.GetIPictureDispFromPicture(image);
            }
            catch
            {
                return null;
            }
        }

        public static Bitmap CreateMask(Bitmap bmp)
        {
            try
            {
                Bitmap cBmp = bmp.Clone(new Rectangle(0, 0, bmp.Width, bmp.Height), PixelFormat.Format24bppRgb);
                // The top-right pixel's color counts as transparent. Pixels equal to it keep that
                // color, and every other pixel becomes black.
                Color transparent = cBmp.GetPixel(cBmp.Width - 1, 0);
                for (int x = 0; x < cBmp.Width; x++)
                    for (int y = 0; y < cBmp.Height; y++)
                    {
                        if (cBmp.GetPixel(x, y) != transparent) cBmp.SetPixel(x, y, Color.Black);
                    }
                return cBmp;
            }
            catch
            {
                return null;
            }
        }
    }
}
