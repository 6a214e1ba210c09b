/*
 * Maps a box given in thousandths of an area onto a page rectangle, converted with MeasureUtils at
 * the given dpi.
 */
using System;
using System.Windows;
using ValnoRa.Base.Utils;

namespace ValnoRa.DiLand.Library.Utils
{
    public static class LanrenexFlexiBookUtils
    {
        public static Rect ConvertFlexiToPageRect(Int32 x, Int32 y, Int32 width, Int32 height, Rect area, Int32 dpi)
        {
            // Example: with area X 100, Width 2000 and x 250, the value is 100 + 2000*250/1000 =
            // 600 before conversion.
            Double posX = MeasureUtils.ConvertPixelToPx(area.X + (area.Width * x / 1000), dpi);
            Double posY = MeasureUtils.ConvertPixelToPx(area.Y + (area.Height * y / 1000), dpi);
            Double sizeX = MeasureUtils.ConvertPixelToPx((area.Width * width / 1000), dpi);
            Double sizeY = MeasureUtils.ConvertPixelToPx((area.Height * height / 1000), dpi);

            Rect ret = new Rect(posX, posY, sizeX, sizeY);

            return ret;
        }
    }
}
