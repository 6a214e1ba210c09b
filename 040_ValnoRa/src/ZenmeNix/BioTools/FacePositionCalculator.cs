/*
 * Locates the top of the head inside a face rectangle. It samples two square patches at the
 * rectangle's upper-left and upper-right corners and averages them as the background colour. It
 * then scans rows downward from the rectangle's top and returns the first row holding a pixel
 * whose ColorFormulas.CalculateDelta from that mean exceeds minDelta. When no pixel differs
 * enough, int.MinValue is returned.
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
    public static class FacePositionCalculator
    {
        public static int GetDistanceFromTopToHead(Bitmap image, Rectangle faceArea, int minDelta, int meanColorAreaSize)
        {
            BitmapData bmpdata = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly,
                                                image.PixelFormat);
            try
            {
                IntPtr pointer = bmpdata.Scan0;
                // Bytes per pixel are taken from stride over width, as in the background
                // uniformity calculator.
                int bits = bmpdata.Stride / bmpdata.Width;
                // number of bytes in the bitmap 
                int bytes = bmpdata.Stride * bmpdata.Height;
                byte[] pixels = new byte[bytes];
                Marshal.Copy(pointer, pixels, 0, bytes);
                List<Color> meanColors = new List<Color>();

                // The patches are meanColorAreaSize pixels square; size 10 on a 200-wide area
                // samples columns X to X+9 and X+190 to X+199 across the first 10 rows, 200 pixels
                // in all. A size of 0 leaves the list empty, and Average throws.
                for (int y = faceArea.Y; y < faceArea.Y + meanColorAreaSize; y++)
                {
                    for (int x = faceArea.X; x < faceArea.X + meanColorAreaSize; x++)
                    {
                        Color color = getColor(bmpdata.Stride, bits, pixels, x, y);
                        meanColors.Add(color);
                    }

                    for (int x = faceArea.X + faceArea.Width - meanColorAreaSize; x < faceArea.X + faceArea.Width; x++)
                    {
                        Color color = getColor(bmpdata.Stride, bits, pixels, x, y);
                        meanColors.Add(color);
                    }
                }

                int meanR = (int)meanColors.Average(x => x.R);
                int meanG = (int)meanColors.Average(x => x.G);
                int meanB = (int)meanColors.Average(x => x.B);
                Color meanColor = Color.FromArgb(meanR, meanG, meanB);

                for (int y = faceArea.Y; y < faceArea.Y + faceArea.Height; y++)
                {
                    for (int x = faceArea.X; x < faceArea.X + faceArea.Width; x++)
                    {
                        Color color = getColor(bmpdata.Stride, bits, pixels, x, y);
                        int colorDelta = ColorFormulas.CalculateDelta(meanColor, color);

                        // Rows are scanned top-down, so the first hit is the topmost differing
                        // row; the value returned is an image row, not an offset from faceArea.Y.
                        if (colorDelta > minDelta)
                        {
                            return y;
                        }
                    }
                }
            }
            finally
            {
                image.UnlockBits(bmpdata);
            }

            // int.MinValue signals that no edge was found, since it cannot be a valid row.
            return int.MinValue;
        }

        private static Color getColor(int stride, int bits, Byte[] pixels, int x, int y)
        {
            // The byte offset is the row times the stride plus the column times bytes per pixel; x
            // 5, y 2, stride 304 and 3 bytes per pixel give 623.
            int xy = y * stride + x * bits;
            byte b = pixels[xy];
            byte g = pixels[xy + 1];
            byte r = pixels[xy + 2];
            return Color.FromArgb(r, g, b);
        }
    }
}
