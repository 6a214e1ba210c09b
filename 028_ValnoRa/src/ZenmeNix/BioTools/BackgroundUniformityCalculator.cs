/*
 * Measures how evenly a background colour spreads across a region by comparing its left and right
 * halves. It copies the locked bitmap's bytes into a managed array and picks the pixels in rect
 * whose red-minus-green and red-minus-blue gaps fall within tolerance of the reference colour's
 * gaps. It sorts those pixels into the left or right half of rect, averages each half and returns
 * the ColorFormulas.CalculateDelta result for the two averages. It returns 0 when either half has
 * no matching pixel, and the bitmap stays locked until the finally block.
 */
using ValnoRa.ZenmeNix.WebBiometricsClient;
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
        /// <summary>
        /// rect is read as raw image coordinates, so any pixel index past the end of the copied
        /// buffer throws IndexOutOfRangeException.
        /// </summary>
        public static int GetBackgroundUniformity(Bitmap image, Rectangle rect, Color backgroundColor, int tolerance)
        {
            var bmpData = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, image.PixelFormat);

            try
            {
                var scanPointer = bmpData.Scan0;
                // Bytes per pixel come from row stride divided by width: a stride of 3000 and a
                // width of 1000 give 3.
                var bits = bmpData.Stride / bmpData.Width;
                var length = bmpData.Stride * bmpData.Height;
                var pixels = new byte[length];


                // The index is row times stride plus column times bytes per pixel. With stride
                // 3000 and 3 bytes, (5, 2) gives 6015. The three bytes there are read as blue,
                // green and red, and any alpha byte is ignored.
                Color getColor(int x, int y)
                {
                    var idx = y * bmpData.Stride + x * bits;
                    var b = pixels[idx];
                    var g = pixels[idx + 1];
                    var r = pixels[idx + 2];
                    return Color.FromArgb(r, g, b);
                }


                // This copy must run before any getColor call, because that local function reads
                // only the pixels array.
                Marshal.Copy(scanPointer, pixels, 0, length);

                // Only channel gaps are compared, not brightness. The reference (200,180,170)
                // gives gaps 20 and 30, and so does the darker pixel (100,80,70), so that pixel
                // matches.
                var idealDelta = Math.Abs(backgroundColor.R - backgroundColor.G);
                var idealDelta2 = Math.Abs(backgroundColor.R - backgroundColor.B);

                var colors1 = new List<Color>();
                var colors2 = new List<Color>();

                for (var x = rect.X; x < rect.X + rect.Width; x++)
                {
                    for (var y = rect.Y; y < rect.Y + rect.Height; y++)
                    {
                        var c = getColor(x, y);
                        var delta = Math.Abs(c.R - c.G);
                        var delta2 = Math.Abs(c.R - c.B);

                        // Both bounds are strict. With tolerance 5 and a gap of 20, only 16 to 24
                        // pass, and with tolerance 0 no pixel passes.
                        if (delta > idealDelta - tolerance && delta < idealDelta + tolerance && delta2 > idealDelta2 - tolerance && delta2 < idealDelta2 + tolerance)
                        {
                            // The split uses integer division: with X=10 and Width=7, columns 10
                            // to 12 go left and 13 to 16 go right.
                            if (x < rect.X + (rect.Width / 2))
                            {
                                colors1.Add(c);
                            }
                            else
                            {
                                colors2.Add(c);
                            }
                        }
                    }
                }

                // This guard keeps Average off an empty list, where it would throw
                // InvalidOperationException.
                if (colors1.Count == 0 || colors2.Count == 0) return 0;

                // The int cast drops the fraction, so an average of 127.9 becomes 127.
                var r1 = (int)colors1.Average(x => x.R);
                var g1 = (int)colors1.Average(x => x.G);
                var b1 = (int)colors1.Average(x => x.B);
                var avg1 = Color.FromArgb(r1, g1, b1);

                var r2 = (int)colors2.Average(x => x.R);
                var g2 = (int)colors2.Average(x => x.G);
                var b2 = (int)colors2.Average(x => x.B);
                var avg2 = Color.FromArgb(r2, g2, b2);

                return ColorFormulas.CalculateDelta(avg1, avg2);
            }
            finally
            {
                // Unlocking in finally releases the bitmap even when indexing throws.
                image.UnlockBits(bmpData);
            }

        }
    }
}
