/*
 * Holds a photo's capture time, EXIF rotation value, and pixel width and height.
 */
using System;

namespace ValnoRa.DiLand.SL.SilverlightApp
{
    public class ImageInformation
    {
        public DateTime DateTaken { get; set; }
        public int ExifRotation { get; set; }
        public int Height { get; set; }
        public int Width { get; set; }
    }
}
