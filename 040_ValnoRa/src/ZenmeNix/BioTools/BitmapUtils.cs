/*
 * Holds two bitmap helpers. The first averages an image's colour by drawing it scaled down into a
 * single pixel and returning that pixel as a WPF colour. The second places bitmaps side by side in
 * a new bitmap as wide as all of them together and as tall as the tallest.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace ValnoRa.ZenmeNix.BioTools
{
    public static class BitmapUtils
    {
        public static Color GetAverageColor(System.Drawing.Bitmap orig)
        {
            using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(1, 1))
            {
                using (System.Drawing.Graphics gfx = System.Drawing.Graphics.FromImage(bmp))
                {
                    // Bicubic scaling blends many source pixels into the one target pixel, so the
                    // result approximates the mean colour; alpha is dropped.
                    gfx.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    gfx.DrawImage(orig, new System.Drawing.Rectangle(0, 0, 1, 1));
                }

                var winFormsColor = bmp.GetPixel(0, 0);
                return Color.FromRgb(winFormsColor.R, winFormsColor.G, winFormsColor.B);
            }
        }

        public static System.Drawing.Bitmap MergeImages(IEnumerable<System.Drawing.Bitmap> images)
        {
            // The sequence is materialised once, so it can be walked twice: first for sizing, then
            // for drawing.
            IList<System.Drawing.Bitmap> bitmaps = images as IList<System.Drawing.Bitmap> ??
                                               images.ToList();

            var width = 0;
            var height = 0;

            foreach (var bmp in bitmaps)
            {
                width += bmp.Width;
                height = bmp.Height > height ? bmp.Height : height;
            }

            // Empty input leaves the width at 0, which the Bitmap constructor rejects; the caller
            // owns the returned bitmap.
            var bitmap = new System.Drawing.Bitmap(width, height);

            using (var g = System.Drawing.Graphics.FromImage(bitmap))
            {
                var localWidth = 0;
                foreach (var bmp in bitmaps)
                {
                    g.DrawImage(bmp, localWidth, 0, bmp.Width, bmp.Height);
                    localWidth += bmp.Width;
                }
            }
            return bitmap;
        }
    }
}
