// Stand-in for Atalasoft DotImage's pixel commands (Atalasoft.Imaging.ImageProcessing.Effects, .Channels,
// .Filters): colour corrections as lookup tables or per-pixel changes in place; alpha, shadow and filter
// commands over System.Drawing bitmaps. Percent values run from -100 to 100, factors are 1 for "unchanged".
using System;
using System.Drawing;
using Atalasoft.Imaging.Memory;
using GdiFormat = System.Drawing.Imaging.PixelFormat;

namespace Atalasoft.Imaging.ImageProcessing.Effects
{
    public class BrightnessContrastCommand : ImageRegionCommand
    {
        public BrightnessContrastCommand(double brightness, double contrast)
        {
            Brightness = brightness;
            Contrast = contrast;
        }

        public double Brightness { get; set; }

        public double Contrast { get; set; }

        internal override byte[][] Lut(Pixels p) => MakeLut((c, v) => (v - 127.5) * (100 + Contrast) / 100 + 127.5 + Brightness * 2.55);
    }

    /// <summary>Gamma above 1 lightens the midtones, below 1 darkens them.</summary>
    public class GammaCommand : ImageRegionCommand
    {
        public GammaCommand(double gamma) { Gamma = gamma; }

        public double Gamma { get; set; }

        internal override byte[][] Lut(Pixels p) => MakeLut((c, v) => 255 * Math.Pow(v / 255.0, 1 / Gamma));
    }

    public class InvertCommand : ImageRegionCommand
    {
        internal override byte[][] Lut(Pixels p) => MakeLut((c, v) => 255 - v);
    }

    /// <summary>0 gives gray, 1 leaves the colours, 2 doubles their distance from gray.</summary>
    public class SaturationCommand : ImageRegionCommand
    {
        public SaturationCommand(double saturation) { Saturation = saturation; }

        public double Saturation { get; set; }

        internal override void Pixel(byte[] d, int i)
        {
            double l = Luminance(d[i], d[i + 1], d[i + 2]);
            for (int c = 0; c < 3; c++)
            {
                d[i + c] = Clamp(l + (d[i + c] - l) * Saturation);
            }
        }
    }

    /// <summary>Gray levels toned by a colour: black gives plain grayscale, a brown gives sepia.</summary>
    public class TintGrayscaleCommand : ImageRegionCommand
    {
        public TintGrayscaleCommand(Color tintColor) { TintColor = tintColor; }

        public Color TintColor { get; set; }

        protected override AtalaImage PerformActualCommand(AtalaImage source, AtalaImage dest, Rectangle imageArea, ref ImageResults results)
        {
            base.PerformActualCommand(source, dest, imageArea, ref results);
            if (source.PixelFormat != PixelFormat.Pixel32bppBgr && source.PixelFormat != PixelFormat.Pixel32bppBgra)
            {
                source.PixelFormat = PixelFormat.Pixel24bppBgr;
            }
            return null;
        }

        internal override void Pixel(byte[] d, int i)
        {
            double l = Luminance(d[i], d[i + 1], d[i + 2]), tint = Luminance(TintColor.B, TintColor.G, TintColor.R);
            d[i] = Clamp(l + TintColor.B - tint);
            d[i + 1] = Clamp(l + TintColor.G - tint);
            d[i + 2] = Clamp(l + TintColor.R - tint);
        }
    }

    /// <summary>Every pixel within the tolerance of one colour (on each channel) takes another.</summary>
    public class ReplaceColorCommand : ImageRegionCommand
    {
        readonly Color oldColor, newColor;
        readonly int tolerance;

        public ReplaceColorCommand(Color oldColor, Color newColor, int tolerance)
        {
            this.oldColor = oldColor;
            this.newColor = newColor;
            this.tolerance = tolerance;
        }

        internal override void Pixel(byte[] d, int i)
        {
            if (Math.Abs(d[i] - oldColor.B) <= tolerance && Math.Abs(d[i + 1] - oldColor.G) <= tolerance && Math.Abs(d[i + 2] - oldColor.R) <= tolerance)
            {
                d[i] = newColor.B;
                d[i + 1] = newColor.G;
                d[i + 2] = newColor.R;
            }
        }
    }

    /// <summary>Pixels whose red clearly outweighs green and blue lose the excess red.</summary>
    public class RedEyeRemovalCommand : ImageRegionCommand
    {
        internal override void Pixel(byte[] d, int i)
        {
            if (d[i + 2] > 80 && d[i + 2] > 1.5 * Math.Max(d[i], d[i + 1]))
            {
                d[i + 2] = (byte)((d[i] + d[i + 1]) / 2);
            }
        }
    }

    /// <summary>Stretches each channel so its darkest and lightest levels (0.5% clipped) reach 0 and 255.</summary>
    public class AutoLevelsCommand : ImageRegionCommand
    {
        internal override byte[][] Lut(Pixels p)
        {
            var h = Histogram(p);
            return MakeLut((c, v) => Stretch(v, Level(h[c], p, 0.005), Level(h[c], p, 0.995)));
        }

        internal static int[][] Histogram(Pixels p)
        {
            var h = new[] { new int[256], new int[256], new int[256] };
            for (int i = 0; i < p.D.Length; i += p.Bpp)
            {
                for (int c = 0; c < 3; c++)
                {
                    h[c][p.D[i + c]]++;
                }
            }
            return h;
        }

        /// <summary>The level below which the given fraction of the pixels lies.</summary>
        internal static int Level(int[] h, Pixels p, double fraction)
        {
            int v = 0;
            for (long sum = h[0], limit = (long)(fraction * p.W * p.H); sum <= limit && v < 255; sum += h[++v])
            {
            }
            return v;
        }

        internal static double Stretch(int v, int low, int high) => high > low ? (v - low) * 255.0 / (high - low) : v;
    }

    /// <summary>Stretches the levels of all channels alike, so the contrast grows and the hues stay.</summary>
    public class AutoContrastCommand : ImageRegionCommand
    {
        internal override byte[][] Lut(Pixels p)
        {
            var h = AutoLevelsCommand.Histogram(p);
            int low = 255, high = 0;
            for (int c = 0; c < 3; c++)
            {
                low = Math.Min(low, AutoLevelsCommand.Level(h[c], p, 0.005));
                high = Math.Max(high, AutoLevelsCommand.Level(h[c], p, 0.995));
            }
            return MakeLut((c, v) => AutoLevelsCommand.Stretch(v, low, high));
        }
    }

    /// <summary>Scales each channel so the three channel means meet (gray world), taking out a colour cast.</summary>
    public class AutoWhiteBalanceCommand : ImageRegionCommand
    {
        internal override byte[][] Lut(Pixels p)
        {
            var mean = new double[3];
            for (int i = 0; i < p.D.Length; i += p.Bpp)
            {
                for (int c = 0; c < 3; c++)
                {
                    // Sums stand for means (only their ratios count); the +1 spares a black channel a zero.
                    mean[c] += p.D[i + c] + 1;
                }
            }
            double gray = (mean[0] + mean[1] + mean[2]) / 3;
            return MakeLut((c, v) => v * gray / mean[c]);
        }
    }

    /// <summary>Auto contrast followed by auto white balance.</summary>
    public class AutoColorCommand : ImageRegionCommand
    {
        internal override void Process(Pixels p)
        {
            new AutoContrastCommand().Process(p);
            new AutoWhiteBalanceCommand().Process(p);
        }
    }

    /// <summary>
    /// Puts a blurred shadow of the image's shape behind it, moved by the offset; the image grows by the
    /// offset to hold it.
    /// </summary>
    public class DropShadowCommand : ImageCommand
    {
        readonly Point offset;
        readonly Color color;
        readonly int blur;
        readonly bool useAlpha;

        public DropShadowCommand(Point offset, Color color, int blur, bool useAlpha)
        {
            this.offset = offset;
            this.color = color;
            this.blur = blur;
            this.useAlpha = useAlpha;
        }

        protected override AtalaImage PerformActualCommand(AtalaImage source, AtalaImage dest, Rectangle imageArea, ref ImageResults results)
        {
            var src = new Pixels(source.Bitmap);
            var bitmap = new Bitmap(src.W + Math.Abs(offset.X), src.H + Math.Abs(offset.Y), GdiFormat.Format32bppArgb);
            var shadow = new Pixels(bitmap);
            var alpha = new byte[shadow.W * shadow.H];
            int sx = Math.Max(offset.X, 0), sy = Math.Max(offset.Y, 0);
            bool hasAlpha = useAlpha && Image.IsAlphaPixelFormat(source.Bitmap.PixelFormat);
            for (int y = 0; y < src.H; y++)
            {
                for (int x = 0; x < src.W; x++)
                {
                    int a = hasAlpha ? src.D[(y * src.W + x) * 4 + 3] : 255;
                    alpha[(y + sy) * shadow.W + x + sx] = (byte)(a * color.A / 255);
                }
            }
            alpha = Filters.SharpenCommand.Blur(alpha, shadow.W, shadow.H, blur);
            for (int i = 0; i < alpha.Length; i++)
            {
                shadow.D[i * 4] = color.B;
                shadow.D[i * 4 + 1] = color.G;
                shadow.D[i * 4 + 2] = color.R;
                shadow.D[i * 4 + 3] = alpha[i];
            }
            shadow.Save();
            using (var g = Graphics.FromImage(bitmap))
            {
                source.Draw(g, new Rectangle(Math.Max(-offset.X, 0), Math.Max(-offset.Y, 0), src.W, src.H));
            }
            return source.Derive(bitmap);
        }
    }
}

namespace Atalasoft.Imaging.ImageProcessing.Channels
{
    /// <summary>Adds to each channel: a percent of full scale, or with percent false a number of levels.</summary>
    public class AdjustChannelCommand : ImageRegionCommand
    {
        readonly bool percent;
        readonly double red, green, blue;

        public AdjustChannelCommand(bool percent, double red, double green, double blue)
        {
            this.percent = percent;
            this.red = red;
            this.green = green;
            this.blue = blue;
        }

        internal override byte[][] Lut(Pixels p) => MakeLut((c, v) => v + (c == 0 ? blue : c == 1 ? green : red) * (percent ? 2.55 : 1));
    }

    /// <summary>
    /// Gives the image an alpha channel from a mask's gray levels (white opaque, black clear): multiplied
    /// into the image's alpha (Mul) or the lower of the two (MaskAndImage). With fitMask the mask is
    /// scaled to the image, else laid at its top-left corner.
    /// </summary>
    public class SetAlphaFromMaskCommand : ImageCommand
    {
        readonly AtalaImage mask;
        readonly bool fitMask;
        readonly AlphaMergeType mergeType;

        public SetAlphaFromMaskCommand(AtalaImage mask, bool fitMask, AlphaMergeType mergeType)
        {
            this.mask = mask;
            this.fitMask = fitMask;
            this.mergeType = mergeType;
        }

        protected override AtalaImage PerformActualCommand(AtalaImage source, AtalaImage dest, Rectangle imageArea, ref ImageResults results)
        {
            var bitmap = AtalaImage.Copy(source.Bitmap, GdiFormat.Format32bppArgb);
            var pixels = new Pixels(bitmap);
            var maskBitmap = fitMask && mask.Size != source.Size
                ? AtalaImage.Resample(mask.Bitmap, source.Size, mask.Bitmap.PixelFormat) : mask.Bitmap;
            var m = new Pixels(maskBitmap);
            for (int y = 0; y < Math.Min(pixels.H, m.H); y++)
            {
                for (int x = 0; x < Math.Min(pixels.W, m.W); x++)
                {
                    int i = (y * m.W + x) * m.Bpp, level = (m.D[i] + m.D[i + 1] + m.D[i + 2]) / 3, a = (y * pixels.W + x) * 4 + 3;
                    pixels.D[a] = (byte)(mergeType == AlphaMergeType.Mul ? pixels.D[a] * level / 255 : Math.Min(pixels.D[a], level));
                }
            }
            pixels.Save();
            if (maskBitmap != mask.Bitmap)
            {
                maskBitmap.Dispose();
            }
            return source.Derive(bitmap);
        }
    }

    /// <summary>Lays the image over a solid background colour and drops the alpha channel.</summary>
    public class FlattenAlphaCommand : ImageCommand
    {
        readonly Color background;

        public FlattenAlphaCommand(Color background) { this.background = background; }

        protected override AtalaImage PerformActualCommand(AtalaImage source, AtalaImage dest, Rectangle imageArea, ref ImageResults results)
        {
            var image = source.Derive(new Bitmap(source.Width, source.Height, GdiFormat.Format24bppRgb));
            image.FillRectangle(imageArea, background);
            using (var g = image.GetGraphics())
            {
                source.Draw(g, imageArea);
            }
            return image;
        }
    }
}

namespace Atalasoft.Imaging.ImageProcessing.Filters
{
    /// <summary>Unsharp mask: each channel moves away from its 3x3 blur by the amount in percent.</summary>
    public class SharpenCommand : ImageRegionCommand
    {
        public SharpenCommand(double amount) { Amount = amount; }

        public double Amount { get; set; }

        internal override void Process(Pixels p)
        {
            var plane = new byte[p.W * p.H];
            for (int c = 0; c < 3; c++)
            {
                for (int i = 0; i < plane.Length; i++)
                {
                    plane[i] = p.D[i * p.Bpp + c];
                }
                var blurred = Blur(plane, p.W, p.H, 1);
                for (int i = 0; i < plane.Length; i++)
                {
                    p.D[i * p.Bpp + c] = Clamp(plane[i] + (plane[i] - blurred[i]) * Amount / 100);
                }
            }
        }

        /// <summary>Box blur of one byte plane with the given radius, edges repeated.</summary>
        internal static byte[] Blur(byte[] plane, int width, int height, int radius)
        {
            var across = new byte[plane.Length];
            var result = new byte[plane.Length];
            BlurPass(plane, across, width, height, 1, width, radius);
            BlurPass(across, result, height, width, width, 1, radius);
            return result;
        }

        static void BlurPass(byte[] source, byte[] target, int length, int lines, int step, int lineStep, int radius)
        {
            for (int line = 0; line < lines; line++)
            {
                for (int i = 0; i < length; i++)
                {
                    int sum = 0;
                    for (int k = -radius; k <= radius; k++)
                    {
                        sum += source[line * lineStep + Math.Max(0, Math.Min(length - 1, i + k)) * step];
                    }
                    target[line * lineStep + i * step] = (byte)(sum / (2 * radius + 1));
                }
            }
        }
    }

    /// <summary>Replaces specks: a channel far (over 40 levels) from its 3x3 median takes the median.</summary>
    public class DustAndScratchRemovalCommand : ImageRegionCommand
    {
        internal override void Process(Pixels p)
        {
            var source = (byte[])p.D.Clone();
            var window = new byte[9];
            for (int y = 1; y < p.H - 1; y++)
            {
                for (int x = 1; x < p.W - 1; x++)
                {
                    for (int c = 0; c < 3; c++)
                    {
                        for (int k = 0; k < 9; k++)
                        {
                            window[k] = source[((y + k / 3 - 1) * p.W + x + k % 3 - 1) * p.Bpp + c];
                        }
                        Array.Sort(window);
                        int i = (y * p.W + x) * p.Bpp + c;
                        if (Math.Abs(source[i] - window[4]) > 40)
                        {
                            p.D[i] = window[4];
                        }
                    }
                }
            }
        }
    }
}
