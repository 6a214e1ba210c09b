/*
 * Estimates the rotation angle and side lengths of a rectangle drawn at an angle inside a
 * transparent image, and separately brute-forces the rectangle that fits a box at a requested
 * angle. GetPsdUserPhotoDetails first finds the bounding box of pixels with non-zero alpha. It
 * then reopens the file, copies its pixel bytes, and samples alpha along the four edges of that
 * box to find where the content touches each edge. Each combination of one contact per edge
 * becomes two side lengths and four arcsine angle estimates, and the combination whose estimates
 * agree best wins. Pixel reads take byte 3 of each pixel as alpha, which is the alpha position for
 * 32-bit ARGB data in GDI+ memory order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using ValnoRa.Base.Logging;

namespace ValnoRa.Base.Imaging
{
    public static class PsdUserPhotoDetailsCalculator
    {
        /// <summary>
        /// 
        /// http://stackoverflow.com/questions/6438765/what-algorithm-to-calculate-a-maximum-sized-rectangle-in-a-rotated-rectangle-and
        /// </summary>
        public static System.Windows.Size GetInscribedRectangleSize(int width, int height, double requestedAngle)
        {
            // Starts as the full box size, which is returned unchanged when no candidate passes
            // the agreement test.
            System.Windows.Size calculatedRectSize = new System.Windows.Size(width, height);

            // Smallest gap found so far between a candidate's angle and requestedAngle; starting
            // at MaxValue lets the first valid candidate win.
            double minimalDifference = Double.MaxValue;
            double sizeRatio = width / (double)height;

            int xStartingLoop = 0;
            int yStartingLoop = 0;

            int xEndingLoop = width;
            int yEndingLoop = height;

            // Angles above 180 search offsets from the box centre to the far edges (x from
            // width/2, y from height/2); otherwise offsets run from 0 to just below the centre.
            // Example: a 100x60 box at angle 30 tries x in 0..49 and y in 0..29.
            if (requestedAngle > 180)
            {
                xStartingLoop = width / 2;
                yStartingLoop = height / 2;

            }
            else
            {
                xEndingLoop = width / 2;
                yEndingLoop = height / 2;

            }
            // Each (x, y) pair is a candidate pair of offsets along the horizontal and vertical
            // edges, so the loops run up to a quarter of width*height times.
            for (int x = xStartingLoop; x < xEndingLoop; x++)
            {
                for (int y = yStartingLoop; y < yEndingLoop; y++)
                {

                    // w and w2 split the width at x, and h2 and h split the height at y, so w + w2
                    // = width and h + h2 = height.
                    double w = x;
                    double h = height - y;
                    double h2 = height - h;
                    double w2 = width - x;
                    double wCalcultatedWithAngleAsHypotenuse = 0;
                    double hCalcultatedWithAngleAsHypotenuse = 0;

                    bool reverseAngle = false;
                    double[] anglesArray = new double[0];


                    // Only reachable in the upper search range: below 180 degrees x stays under
                    // width/2, so the else branch runs every time. Angles from this branch are
                    // mirrored to 360 minus their mean further down.
                    if (w > width / 2)
                    {
                        wCalcultatedWithAngleAsHypotenuse = Math.Sqrt(h * h + w * w);
                        double w3 = width - w;
                        hCalcultatedWithAngleAsHypotenuse = Math.Sqrt(w3 * w3 + h2 * h2);
                        anglesArray = new double[] { CalculateAngle(h, wCalcultatedWithAngleAsHypotenuse),
                                                     CalculateAngle(w2, hCalcultatedWithAngleAsHypotenuse),
                                                     CalculateAngle(height-h2, wCalcultatedWithAngleAsHypotenuse),
                                                     CalculateAngle(width-w, hCalcultatedWithAngleAsHypotenuse)};
                        reverseAngle = true;
                    }
                    else
                    {
                        // Both side lengths come from Pythagoras on the split edges, and each of
                        // the four angles is asin(opposite / side); a ratio above 1 makes
                        // Math.Asin return NaN.
                        hCalcultatedWithAngleAsHypotenuse = Math.Sqrt(h * h + w * w);
                        double w3 = width - w;
                        wCalcultatedWithAngleAsHypotenuse = Math.Sqrt(w3 * w3 + h2 * h2);
                        anglesArray = new double[] { CalculateAngle(height-h, wCalcultatedWithAngleAsHypotenuse),
                                                     CalculateAngle(width-w2, hCalcultatedWithAngleAsHypotenuse),
                                                     CalculateAngle(h2, wCalcultatedWithAngleAsHypotenuse),
                                                     CalculateAngle(w, hCalcultatedWithAngleAsHypotenuse)};
                    }


                    // The four estimates must agree within 0.04 degrees. A NaN estimate slips past
                    // this test, but it makes diff NaN, and NaN never compares less than
                    // minimalDifference, so such a candidate cannot win.
                    if (Math.Abs(anglesArray.Min() - anglesArray.Max()) > 0.04)
                        continue;

                    double averageAngle = anglesArray.Average();

                    if (reverseAngle)
                    {
                        // Example: an average of 5 degrees becomes 355.
                        averageAngle = 360 + averageAngle * (-1);
                    }

                    double diff = Math.Abs(averageAngle - requestedAngle);

                    if (diff < minimalDifference)
                    {
                        minimalDifference = diff;
                        calculatedRectSize = new System.Windows.Size(wCalcultatedWithAngleAsHypotenuse, hCalcultatedWithAngleAsHypotenuse);
                    }

                    // Stops at the first candidate within 0.01 degrees. Example: requestedAngle 0
                    // with x = 0 and y = 0 gives four angles of 0, so the full size (width,
                    // height) is returned at once.
                    if (minimalDifference < 0.01) return calculatedRectSize;
                }
            }
            return calculatedRectSize;
        }

        /// <summary>
        /// Opens the file twice: once to find the box of pixels with non-zero alpha, and once to
        /// measure the content inside it. An image with no such box yields Width 0, Height 0, Angle
        /// 0, because every one-pixel edge scan then comes back empty.
        /// </summary>
        public static PsdUserPhotoDetails GetPsdUserPhotoDetails(string path)
        {
            bool containsTransparentPixels;
            Rectangle imageContentRect = GetSolidAreaInsideTransparentImage(path, out containsTransparentPixels);

            using (var image = (Bitmap)Bitmap.FromFile(path))
            {
                return GetPsdUserPhotoDetailsInternal(image, new Rectangle(imageContentRect.X, imageContentRect.Y, imageContentRect.Width, imageContentRect.Height),0);
            }
        }

        /// <summary>
        /// Converts asin(base / hypotenuse) from radians to degrees. The result lies in -90..90 and
        /// is NaN when the ratio leaves -1..1, including 0/0.
        /// </summary>
        private static double CalculateAngle(double @base, double hypotenuse)
        {
            double calculatedAngle = Math.Asin(@base / hypotenuse);
            return calculatedAngle * (180 / Math.PI);
        }

        /// <summary>
        /// Scans one column (minX == maxX) or one row (minY == maxY), both bounds inclusive. It
        /// returns the positions that share the highest alpha seen, starting from a floor of 127: a
        /// higher alpha restarts the list and an equal one is appended. The list is returned only
        /// if some pixel fell below the running maximum. Example: alphas 0, 0, 255, 255, 0 give the
        /// two 255 positions, while a line of all 255 gives none.
        /// </summary>
        private static List<System.Drawing.Point> GetPoints(int minX, int maxX, int minY, int maxY, int stride, int bits, byte[] pixels)
        {
            bool showDebug = true;
            var points = new List<System.Drawing.Point>();

            byte maxTransparency = 127;
            int previousTransparency = -1;
            bool foundSolidLine = false;
            for (int x = minX; x <= maxX; x++)
            {
                for (int y = minY; y <= maxY; y++)
                {
                    // Byte offset of the pixel: rows are stride bytes apart and pixels are bits
                    // bytes apart; byte 3 is read as alpha.
                    int offset = y * stride + x * bits;
                    byte transparency = pixels[offset + 3];
                    
                    if (previousTransparency >= 0)
                    {
                        if (showDebug)
                        {
                            if (transparency < previousTransparency)
                            {
                                showDebug = false;
                            }
                        }
                    }
                    previousTransparency = transparency;

                    if (transparency > maxTransparency)
                    {
                        maxTransparency = transparency;
                        points = new List<System.Drawing.Point>();
                        points.Add(new System.Drawing.Point(x,y));
                    }
                    else if (transparency == maxTransparency)
                    {
                        points.Add(new System.Drawing.Point(x,y));
                    }

                    else
                    {
                        // Marks that at least one pixel sat below the running maximum, so the line
                        // is not uniformly at its peak.
                        foundSolidLine = true;
                    }
                }
            }

            if (foundSolidLine)
                return points;

            return new List<System.Drawing.Point>();
        }

        /// <summary>
        /// Pairs edge contacts of rect into candidate rotated rectangles and returns the best angle
        /// and side lengths, or rect's size with angle 0 when the edges give nothing usable.
        /// </summary>
        private static PsdUserPhotoDetails GetPsdUserPhotoDetailsInternal(Bitmap image, Rectangle rect, int error)
        {
            var originalImgWidth = image.Width;
            var originalImgHeight = image.Height;

            // Copies every pixel byte into a managed array so the bitmap can be unlocked before
            // the scans; bits is bytes per pixel derived from the stride, which is 4 for 32-bit
            // pixels.
            var bmpData = image.LockBits(new Rectangle(0, 0, originalImgWidth, originalImgHeight), ImageLockMode.ReadOnly, image.PixelFormat);
            var ptrFirstPixel = bmpData.Scan0;
            var bits = bmpData.Stride / bmpData.Width;
            var bytes = bmpData.Stride * bmpData.Height;
            var pixels = new byte[bytes];
            Marshal.Copy(ptrFirstPixel, pixels, 0, bytes);
            image.UnlockBits(bmpData);

            var max = Double.MaxValue;

            // Each call samples one edge of rect. Right and bottom use rect.X + rect.Width and
            // rect.Y + rect.Height, which are the last column and row with non-zero alpha as
            // GetSolidAreaInsideTransparentImage builds rect.
            var pointsLeft = GetPoints(rect.X, rect.X, rect.Y, rect.Y + rect.Height, bmpData.Stride, bits, pixels);
            var pointsTop = GetPoints(rect.X, rect.X + rect.Width, rect.Y, rect.Y, bmpData.Stride, bits, pixels);
            var pointsRight = GetPoints(rect.X + rect.Width, rect.X + rect.Width, rect.Y, rect.Y + rect.Height, bmpData.Stride, bits, pixels);
            var pointsBottom = GetPoints(rect.X, rect.X + rect.Width, rect.Y + rect.Height, rect.Y + rect.Height, bmpData.Stride, bits, pixels);

            var bestPsdDetails = new PsdUserPhotoDetails() { Width = rect.Width, Height = rect.Height, Angle = 0 };

            // An edge without contacts leaves nothing to pair, so rect's own size with angle 0 is
            // returned.
            if (pointsLeft.Count == 0 || pointsTop.Count == 0 || pointsRight.Count == 0 || pointsBottom.Count == 0)
            {
                return bestPsdDetails;
            }
            // On arrête si on a trop de points car ca signifie que l'analyse de l'image se passe mal
            if (pointsLeft.Count > 15 || pointsTop.Count > 15 || pointsRight.Count > 15 || pointsBottom.Count > 15)
            {
                // The cap also bounds the nested loops below to at most 15^4 = 50625 combinations.
                return bestPsdDetails;
            }

            // Tolerance is 3% of the full image's larger side, computed before the sizes are
            // replaced by rect's. Example: a 1000x800 image gives 30 pixels.
            int maxOffsetPoints = Convert.ToInt32(Math.Max(originalImgWidth, originalImgHeight) * 0.03);

            // Contacts and sizes are expressed relative to the content rectangle.
            originalImgWidth = rect.Width;
            originalImgHeight = rect.Height;
            // Shifts every contact into rect-relative coordinates so they compare directly with
            // rect's width and height.
            pointsLeft = pointsLeft.Select(p => new System.Drawing.Point(p.X - rect.X, p.Y - rect.Y)).ToList();
            pointsTop = pointsTop.Select(p => new System.Drawing.Point(p.X - rect.X, p.Y - rect.Y)).ToList();
            pointsRight = pointsRight.Select(p => new System.Drawing.Point(p.X - rect.X, p.Y - rect.Y)).ToList();
            pointsBottom = pointsBottom.Select(p => new System.Drawing.Point(p.X - rect.X, p.Y - rect.Y)).ToList();

            // Tries every combination of one contact per edge; a later combination replaces the
            // best only with a strictly smaller spread, so ties keep the first found.
            foreach (var pointTop in pointsTop)
            {
                foreach (var pointLeft in pointsLeft)
                {
                    foreach (var pointRight in pointsRight)
                    {
                        foreach (var pointBottom in pointsBottom)
                        {
                            // Requires leftY + rightY to be within maxOffsetPoints of the height,
                            // and topX + bottomX within it of the width, as for a rectangle
                            // centred in rect. Example: height 400, left y 100 and right y 310 are
                            // off by 10, which passes a 30-pixel tolerance.
                            if ((Math.Abs(originalImgHeight - pointLeft.Y - pointRight.Y) > maxOffsetPoints) || (Math.Abs(originalImgWidth - pointTop.X - pointBottom.X) > maxOffsetPoints ))
                            {
                                continue;
                            }

                            double w = 0;
                            double h = 0;
                            bool reverseAngle = false;
                            double[] anglesArray = new double[0];

                            // Premier measurement
                            if (pointTop.X > originalImgWidth / 2)
                            {
                                w = Math.Sqrt(pointLeft.Y * pointLeft.Y + pointTop.X * pointTop.X);

                                double x = originalImgWidth - pointTop.X;
                                h = Math.Sqrt(x * x + pointRight.Y * pointRight.Y);

                                anglesArray = new[]{
                                                                          CalculateAngle(pointLeft.Y, w),
                                                                          CalculateAngle(pointBottom.X, h),
                                                                          CalculateAngle(originalImgHeight - pointRight.Y, w),
                                                                          CalculateAngle(originalImgWidth - pointTop.X, h)
                                                                      };

                                reverseAngle = true;
                            }

                            // Deuxieme measurement
                            else
                            {
                                // Otherwise the roles swap: h runs from the left contact to the
                                // top contact and w from the top contact to the right contact,
                                // each found by Pythagoras.
                                h = Math.Sqrt(pointLeft.Y * pointLeft.Y + pointTop.X * pointTop.X);

                                double x = originalImgWidth - pointTop.X;
                                w = Math.Sqrt(x * x + pointRight.Y * pointRight.Y);

                                anglesArray = new[]{
                                                                          CalculateAngle(originalImgHeight - pointLeft.Y, w),
                                                                          CalculateAngle(originalImgWidth - pointBottom.X, h),
                                                                          CalculateAngle(pointRight.Y, w),
                                                                          CalculateAngle(pointTop.X, h)
                                                                      };
                            }

                            // Any ratio above 1, such as an offset longer than the side it is
                            // divided by, makes an angle NaN, and the combination is skipped.
                            if (anglesArray.Any(x => Double.IsNaN(x)))
                            {
                                continue;
                            }

                            double averageAngle = anglesArray.Average();
                            // diff is the spread of the four estimates and doubles as the ranking
                            // score: up to 3 degrees is accepted, and the lowest wins.
                            double diff = Math.Abs(anglesArray.Min() - anglesArray.Max());

                            if (diff > 3)
                                continue;

                            if (reverseAngle)
                            {
                                averageAngle = 360 + averageAngle * (-1);
                            }

                            if (diff < max)
                            {
                                // Width and Height become the measured side lengths, not rect's
                                // size.
                                bestPsdDetails = new PsdUserPhotoDetails() { Angle = averageAngle, Width = w, Height = h };
                                max = diff;
                            }
                        }
                    }
                }
            }
            return bestPsdDetails;
        }

        /// <summary>
        /// Permet de trouver la zone de l'image qui ne contient pas de transparence.
        /// </summary>
        private static Rectangle GetSolidAreaInsideTransparentImage(string path, out bool solidAreaContainsTransparentPixels)
        {
            // The out flag starts false and is set only by the second scan.
            solidAreaContainsTransparentPixels = false;
            using (var image = (Bitmap)Bitmap.FromFile(path))
            {
                var imageWidth = image.Width;
                var imageHeight = image.Height;
                // Bounds start inverted (left at width, top at height, right and bottom at 0), so
                // the first pixel with non-zero alpha sets all four.
                int left = imageWidth;
                int right = 0;
                int bottom = 0;
                int top = imageHeight;
                // Unlocked in the finally block, so the bits are released on every return path and
                // when an exception is thrown.
                var bitmapData = image.LockBits(new Rectangle(0, 0, imageWidth, imageHeight), ImageLockMode.ReadOnly, image.PixelFormat);
                try
                {
                    var ptrFirstPixel = bitmapData.Scan0;
                    var bits = bitmapData.Stride / bitmapData.Width;
                    var bytes = bitmapData.Stride * bitmapData.Height;
                    var pixels = new byte[bytes];
                    Marshal.Copy(ptrFirstPixel, pixels, 0, bytes);

                    for (int x = 0; x < imageWidth; x++)
                    {
                        for (int y = 0; y < imageHeight; y++)
                        {
                            int offset = y * bitmapData.Stride + x * bits;
                            byte transparency = pixels[offset + 3];
                            // Any non-zero alpha counts, even a nearly transparent pixel.
                            if (transparency > 0)
                            {
                                if (x < left)
                                    left = x;
                                if (x > right)
                                    right = x;
                                if (y < top)
                                    top = y;
                                if (y > bottom)
                                    bottom = y;
                            }
                        }
                    }
                    // Also true when no pixel has alpha or the content is a single column or row;
                    // the empty Rectangle (0, 0, 0, 0) then leads the caller to report zero size.
                    if (left >= right || top >= bottom)
                    {
                        return new Rectangle();
                    }
                    // Width and Height are right - left and bottom - top, so rect.X + rect.Width
                    // lands on the last content column rather than one past it. Example: content
                    // at x 5..14 gives X 5 and Width 9.
                    var rect = new Rectangle(left, top, right - left, bottom - top);
                    //Sur la photo " hardcore", l'angoisse revient après le premier pixel non transparent : trouvé on doit parcourir le reste de la zone pour voir si il y a de la transparence
                    for (int x = rect.X; x < rect.X + rect.Width; x++)
                    {
                        // Covers columns X..right-1 and rows Y..bottom-1; any alpha below 255
                        // there sets the flag.
                        for (int y = rect.Y; y < rect.Y + rect.Height; y++)
                        {
                            int offset = y * bitmapData.Stride + x * bits;
                            byte transparency = pixels[offset + 3];
                            if (transparency < 255)
                            {
                                solidAreaContainsTransparentPixels = true;
                            }
                        }
                    }
                    return rect;
                }finally
                {
                    image.UnlockBits(bitmapData);
                }
            }
        }
    }
}
