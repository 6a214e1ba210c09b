/*
 * Plain data holder for a photo's angle, width, height and integer version.
 */
using System;

namespace ValnoRa.Base.Imaging
{
    public class PsdUserPhotoDetails
    {
        public double Angle { get; set; }

        public double Height { get; set; }

        public int Version { get; set; }

        public double Width { get; set; }
    }
}
