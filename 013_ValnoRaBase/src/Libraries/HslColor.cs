using System;
using System.Windows.Media;

namespace ValnoRa.Base.Libraries
{
    /// <summary>
    /// A colour as hue (0 to 360 degrees), saturation and lightness (0 to 1).
    /// </summary>
    public struct HslColor
    {
        public double H;
        public double S;
        public double L;

        /// <summary>
        /// Greys (equal R, G and B) get hue and saturation 0.
        /// </summary>
        public static HslColor FromColor(Color color)
        {
            double r = color.R / 255.0, g = color.G / 255.0, b = color.B / 255.0;
            double max = Math.Max(r, Math.Max(g, b)), min = Math.Min(r, Math.Min(g, b));
            double d = max - min;
            var hsl = new HslColor { L = (max + min) / 2 };
            if (d == 0)
                return hsl;
            hsl.S = hsl.L > 0.5 ? d / (2 - max - min) : d / (max + min);
            if (max == r)
                hsl.H = (g - b) / d + (g < b ? 6 : 0);
            else if (max == g)
                hsl.H = (b - r) / d + 2;
            else
                hsl.H = (r - g) / d + 4;
            hsl.H *= 60;
            return hsl;
        }
    }
}
