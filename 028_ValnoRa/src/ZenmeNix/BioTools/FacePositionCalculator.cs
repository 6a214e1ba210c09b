/*
 * Finds the first row, scanning down a face area, that holds a pixel clearly different from an
 * estimated background colour. The background colour is the average of two square patches of side
 * meanColorAreaSize, taken at the top-left and top-right corners of the search area, which
 * defaults to the face area. The face area is then scanned row by row, left to right. The method
 * returns the image row of the first pixel whose ColorFormulas.CalculateDelta from that average
 * exceeds minDelta, or int.MinValue if there is none. The bitmap stays locked for the whole scan
 * and is unlocked in finally.
 */
using ValnoRa.ZenmeNix.WebBiometricsClient;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;

namespace ValnoRa.ZenmeNix.BioTools
{
    public static class FacePositionCalculator
    {
        /// <summary>
        /// This overload uses the face area itself as the area where the background patches are
        /// sampled.
        /// </summary>
        public static int GetDistanceFromTopToHead(Bitmap image, Rectangle faceArea, int minDelta, int meanColorAreaSize)
        {
            return GetDistanceFromTopToHead(image, faceArea, minDelta, meanColorAreaSize, faceArea);
        }
        public static int GetDistanceFromTopToHead(Bitmap image, Rectangle faceArea, int minDelta, int meanColorAreaSize, Rectangle meanColorSearchArea)
        {
            var bmpData = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, image.PixelFormat);

            try
            {
                var scanPointer = bmpData.Scan0;
                // Bytes per pixel are stride divided by width, and getColor reads the first three
                // bytes of a pixel as blue, green and red.
                var bits = bmpData.Stride / bmpData.Width;
                var length = bmpData.Stride * bmpData.Height;
                var pixels = new byte[length];
                Marshal.Copy(scanPointer, pixels, 0, length);
                var colors = new List<Color>();

                Color getColor(int x, int y)
                {
                    var idx = y * bmpData.Stride + x * bits;
                    var b = pixels[idx];
                    var g = pixels[idx + 1];
                    var r = pixels[idx + 2];
                    return Color.FromArgb(r, g, b);
                }

                void addColor(int x, int y)
                {
                    var c = getColor(x, y);
                    colors.Add(c);
                }

                // With size 10 and a search area at X=50 with Width=200, the patches cover columns
                // 50 to 59 and 240 to 249 over the first ten rows, which is 200 samples. A size of
                // 0 or less leaves colors empty, and Average then throws
                // InvalidOperationException. A size over half the width makes the patches overlap,
                // so some pixels are counted twice.
                for (int y = meanColorSearchArea.Y; y < meanColorSearchArea.Y + meanColorAreaSize; y++)
                {
                    for (int x = meanColorSearchArea.X; x < meanColorSearchArea.X + meanColorAreaSize; x++)
                    {
                        addColor(x, y);
                    }
                    for (int x = meanColorSearchArea.X + meanColorSearchArea.Width - meanColorAreaSize; x < meanColorSearchArea.X + meanColorSearchArea.Width; x++)
                    {
                        addColor(x, y);
                    }
                }

                // The int casts truncate each channel average.
                var r = (int)colors.Average(x => x.R);
                var g = (int)colors.Average(x => x.G);
                var b = (int)colors.Average(x => x.B);

                var color = Color.FromArgb(r, g, b);

                // Because the scan is row-major, the topmost qualifying row wins. The returned y
                // is in image coordinates, not relative to faceArea.
                for (int y = faceArea.Y; y < faceArea.Y + faceArea.Height; y++)
                {
                    for (int x = faceArea.X; x < faceArea.X + faceArea.Width; x++)
                    {
                        var pointColor = getColor(x, y);
                        var delta = ColorFormulas.CalculateDelta(color, pointColor);
                        // The test is strict, so a delta exactly equal to minDelta does not count
                        // as a hit.
                        if (delta > minDelta)
                        {
                            // Returning from inside try still runs finally, so the bitmap is
                            // unlocked.
                            return y;
                        }
                    }
                }


            }
            finally
            {
                image.UnlockBits(bmpData);
            }

            // This sentinel is reached only when no face-area pixel exceeds minDelta, so callers
            // must check for it before using the result as a row.
            return int.MinValue;
        }
    }
}
