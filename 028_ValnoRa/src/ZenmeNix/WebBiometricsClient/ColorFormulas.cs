using System;
using System.Drawing;

namespace ValnoRa.ZenmeNix.WebBiometricsClient
{
    /// <summary>
    /// Colour difference as the eye sees it: the CIE76 delta E between two sRGB colours in CIE Lab.
    /// </summary>
    public static class ColorFormulas
    {
        public static int CalculateDelta(Color color1, Color color2)
        {
            var lab1 = ToLab(color1);
            var lab2 = ToLab(color2);
            var dl = lab1[0] - lab2[0];
            var da = lab1[1] - lab2[1];
            var db = lab1[2] - lab2[2];
            return (int)Math.Round(Math.Sqrt(dl * dl + da * da + db * db));
        }

        private static double[] ToLab(Color color)
        {
            double r = Linear(color.R), g = Linear(color.G), b = Linear(color.B);
            // sRGB to XYZ, relative to the D65 white point.
            var x = F((0.4124 * r + 0.3576 * g + 0.1805 * b) / 0.95047);
            var y = F(0.2126 * r + 0.7152 * g + 0.0722 * b);
            var z = F((0.0193 * r + 0.1192 * g + 0.9505 * b) / 1.08883);
            return new[] { 116 * y - 16, 500 * (x - y), 200 * (y - z) };
        }

        private static double Linear(byte channel)
        {
            var c = channel / 255d;
            return c <= 0.04045 ? c / 12.92 : Math.Pow((c + 0.055) / 1.055, 2.4);
        }

        private static double F(double t)
        {
            return t > 0.008856 ? Math.Pow(t, 1d / 3) : 7.787 * t + 16d / 116;
        }
    }
}
