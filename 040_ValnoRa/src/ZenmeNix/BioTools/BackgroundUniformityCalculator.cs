/*
 * Measures how even a background is inside a rectangle. It copies the locked bitmap into a byte
 * array and keeps the pixels whose red-minus-green and red-minus-blue gaps lie near those of the
 * expected background colour. It averages the kept pixels separately for the left and right halves
 * of the rectangle. The result is ColorFormulas.CalculateDelta between the two averages, or 0 when
 * either half has no matching pixel.
 */
using ValnoRa.Base.Helpers;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;

namespace ValnoRa.ZenmeNix.BioTools
{
    public static class BackgroundUniformityCalculator
    {
        public static int GetBackgroundUniformity(Bitmap image, Rectangle rect, Color backgroundColor, int tolerance)
        {
            BitmapData bmpdata = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly,
                                                image.PixelFormat);
            try
            {
                IntPtr pointer = bmpdata.Scan0;
                // Bytes per pixel come from stride over width; a 24-bit image 101 pixels wide has
                // stride 304, and 304 / 101 truncates to 3.
                int bits = bmpdata.Stride / bmpdata.Width;
                // number of bytes in the bitmap 
                int bytes = bmpdata.Stride * bmpdata.Height;
                byte[] pixels = new byte[bytes];
                Marshal.Copy(pointer, pixels, 0, bytes);

                List<Color> colors = new List<Color>();

                // Pixels are matched on channel gaps rather than raw values, so shifting all three
                // channels by the same amount keeps a pixel matching; a background of (200, 100,
                // 50) gives gaps 100 and 150.
                int backColor = Math.Abs(backgroundColor.R - backgroundColor.G);
                int backColor2 = Math.Abs(backgroundColor.R - backgroundColor.B);

                List<Color> leftColors = new List<Color>();
                List<Color> rightColors = new List<Color>();

                for (int x = rect.X; x < rect.X + rect.Width; x++)
                {
                    for (int y = rect.Y; y < rect.Y + rect.Height; y++)
                    {
                        var c = getColor(bmpdata.Stride, bits, pixels, x, y);
                        int one = Math.Abs(c.R - c.G);
                        int two = Math.Abs(c.R - c.B);

                        // The bounds are strict: with tolerance 10 and gap 100, a pixel's gap must
                        // fall between 91 and 109.
                        if (one > backColor - tolerance && one < backColor + tolerance && two > backColor2 - tolerance
                            && two < backColor2 + tolerance)
                        {
                            // Columns left of the midpoint go to the left list and the rest to the
                            // right; with X 0 and width 7, columns 0 to 2 are left and 3 to 6 are
                            // right.
                            if (x < rect.X + (rect.Width / 2))
                            {
                                leftColors.Add(c);
                            }
                            else
                            {
                                rightColors.Add(c);
                            }
                        }
                    }
                }

                // Returning 0 here keeps Average from throwing on an empty list.
                if (leftColors.Count == 0 || rightColors.Count == 0)
                {
                    return 0;
                }

                int avgR1 = (int)leftColors.Average(x => x.R);
                int avgG1 = (int)leftColors.Average(x => x.G);
                int avgB1 = (int)leftColors.Average(x => x.B);
                Color left = Color.FromArgb(avgR1, avgG1, avgB1);

                int avgR2 = (int)rightColors.Average(x => x.R);
                int avgG2 = (int)rightColors.Average(x => x.G);
                int avgB2 = (int)rightColors.Average(x => x.B);
                Color right = Color.FromArgb(avgR2, avgG2, avgB2);

                return ColorFormulas.CalculateDelta(left, right);
            }
            finally
            {
                // Unlocking in finally releases the bitmap even when the rectangle reaches outside
                // the image and indexing throws.
                image.UnlockBits(bmpdata);
            }
        }

        private static Color getColor(int stride, int bits, Byte[] pixels, int x, int y)
        {
            // Bytes are read in B, G, R order as GDI+ stores them; any alpha byte is ignored.
            int xy = y * stride + x * bits;
            byte b = pixels[xy];
            byte g = pixels[xy + 1];
            byte r = pixels[xy + 2];
            return Color.FromArgb(r, g, b);
        }
    }
}
