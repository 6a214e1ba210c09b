// Stand-in for Atalasoft DotImage's command model (Atalasoft.Imaging.ImageProcessing, .Transforms):
// ImageCommand runs VerifyProperties, ConstructFinalImage and PerformActualCommand in turn; a command that
// returns no image has changed the source in place. Geometry and compositing are done with System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Atalasoft.Imaging.Memory;

namespace Atalasoft.Imaging.ImageProcessing
{
    public enum AlphaMergeType { Mul, MaskAndImage }

    public enum InterpolationMode { Default, BiLinear }

    public class ImageResults
    {
        public AtalaImage Image { get; set; }

        public bool IsImageSourceImage { get; set; }
    }

    public class RegionOfInterest
    {
        public RegionOfInterest(Rectangle rectangle) : this(new Region(rectangle))
        {
        }

        public RegionOfInterest(Region region) { Region = region; }

        internal Region Region { get; }
    }

    public class ImageCommand
    {
        static readonly PixelFormat[] formats = { PixelFormat.Pixel24bppBgr, PixelFormat.Pixel32bppBgr, PixelFormat.Pixel32bppBgra };

        public ProgressEventHandler Progress { get; set; }

        public bool ApplyToAnyPixelFormat { get; set; }

        public virtual bool CanApplyToAnyPixelFormat => true;

        public virtual bool InPlaceProcessing => false;

        public virtual PixelFormat[] SupportedPixelFormats => formats;

        public virtual AtalaImage ApplyToImage(AtalaImage image) => Apply(image).Image;

        public virtual ImageResults Apply(AtalaImage image)
        {
            VerifyProperties(image);
            var results = new ImageResults();
            var dest = ConstructFinalImage(image);
            results.Image = PerformActualCommand(image, dest, new Rectangle(Point.Empty, image.Size), ref results) ?? dest ?? image;
            results.IsImageSourceImage = results.Image == image;
            return results;
        }

        protected virtual void VerifyProperties(AtalaImage image)
        {
        }

        protected virtual AtalaImage ConstructFinalImage(AtalaImage image) => null;

        protected virtual AtalaImage PerformActualCommand(AtalaImage source, AtalaImage dest, Rectangle imageArea, ref ImageResults results) => null;
    }

    /// <summary>
    /// A command that changes pixels in place, over the whole image or only inside RegionOfInterest.
    /// Subclasses give a per-channel lookup table (Lut), a per-pixel change (Pixel) or their own Process.
    /// </summary>
    public abstract class ImageRegionCommand : ImageCommand
    {
        public RegionOfInterest RegionOfInterest { get; set; }

        public override bool InPlaceProcessing => true;

        protected override AtalaImage PerformActualCommand(AtalaImage source, AtalaImage dest, Rectangle imageArea, ref ImageResults results)
        {
            var target = RegionOfInterest == null ? source.Bitmap : AtalaImage.Copy(source.Bitmap, source.Bitmap.PixelFormat);
            var pixels = new Pixels(target);
            Process(pixels);
            pixels.Save();
            if (target != source.Bitmap)
            {
                using (target)
                using (var g = source.GetGraphics())
                {
                    g.CompositingMode = CompositingMode.SourceCopy;
                    g.Clip = RegionOfInterest.Region;
                    g.DrawImage(target, imageArea);
                }
            }
            return null;
        }

        internal virtual void Process(Pixels p)
        {
            var lut = Lut(p);
            var d = p.D;
            for (int i = 0; i < d.Length; i += p.Bpp)
            {
                if (lut == null)
                {
                    Pixel(d, i);
                    continue;
                }
                for (int c = 0; c < 3; c++)
                {
                    d[i + c] = lut[c][d[i + c]];
                }
            }
        }

        internal virtual byte[][] Lut(Pixels p) => null;

        /// <summary>Changes one pixel at d[i] (blue), d[i + 1] (green), d[i + 2] (red).</summary>
        internal virtual void Pixel(byte[] d, int i)
        {
        }

        /// <summary>A table per channel (0 blue, 1 green, 2 red) from f(channel, level).</summary>
        internal static byte[][] MakeLut(Func<int, int, double> f)
        {
            var lut = new byte[3][];
            for (int c = 0; c < 3; c++)
            {
                lut[c] = new byte[256];
                for (int v = 0; v < 256; v++)
                {
                    lut[c][v] = Clamp(f(c, v));
                }
            }
            return lut;
        }

        internal static byte Clamp(double v) => (byte)Math.Max(0, Math.Min(255, Math.Round(v)));

        internal static double Luminance(int b, int g, int r) => 0.299 * r + 0.587 * g + 0.114 * b;
    }

    public class ChangePixelFormatCommand : ImageCommand
    {
        readonly PixelFormat pixelFormat;

        public ChangePixelFormatCommand(PixelFormat pixelFormat) { this.pixelFormat = pixelFormat; }

        protected override AtalaImage PerformActualCommand(AtalaImage source, AtalaImage dest, Rectangle imageArea, ref ImageResults results)
            => source.GetChangedPixelFormat(pixelFormat);
    }

    /// <summary>Draws another image over this one in place, blending by the overlay's alpha.</summary>
    public class OverlayCommand : ImageCommand
    {
        readonly AtalaImage overlay;
        readonly Point position;

        public OverlayCommand(AtalaImage overlay, Point position)
        {
            this.overlay = overlay;
            this.position = position;
        }

        public override bool InPlaceProcessing => true;

        protected override AtalaImage PerformActualCommand(AtalaImage source, AtalaImage dest, Rectangle imageArea, ref ImageResults results)
        {
            using (var g = source.GetGraphics())
            {
                overlay.Draw(g, new Rectangle(position, overlay.Size));
            }
            return null;
        }
    }

    /// <summary>Scales to a given size, or so that the longer side gets a given length.</summary>
    public class ResampleCommand : ImageCommand
    {
        readonly Size size;
        readonly int longerSide;

        public ResampleCommand(Size size) { this.size = size; }

        public ResampleCommand(int longerSide) { this.longerSide = longerSide; }

        protected override AtalaImage PerformActualCommand(AtalaImage source, AtalaImage dest, Rectangle imageArea, ref ImageResults results)
        {
            var target = size;
            if (longerSide > 0)
            {
                double scale = (double)longerSide / Math.Max(source.Width, source.Height);
                target = new Size(Math.Max(1, (int)Math.Round(source.Width * scale)), Math.Max(1, (int)Math.Round(source.Height * scale)));
            }
            return source.Derive(AtalaImage.Resample(source.Bitmap, target, source.Bitmap.PixelFormat));
        }
    }
}

namespace Atalasoft.Imaging.ImageProcessing.Transforms
{
    public class FlipCommand : ImageCommand
    {
        readonly FlipDirection direction;

        public FlipCommand(FlipDirection direction) { this.direction = direction; }

        public override bool InPlaceProcessing => true;

        protected override AtalaImage PerformActualCommand(AtalaImage source, AtalaImage dest, Rectangle imageArea, ref ImageResults results)
        {
            source.Flip(direction);
            return null;
        }
    }

    /// <summary>Turns the image clockwise by the angle; the corners an odd angle opens are filled.</summary>
    public class RotateCommand : ImageCommand
    {
        readonly double angle;
        readonly ImageProcessing.InterpolationMode mode;
        readonly Color fillColor;

        public RotateCommand(double angle) : this(angle, ImageProcessing.InterpolationMode.Default, Color.Black)
        {
        }

        public RotateCommand(double angle, ImageProcessing.InterpolationMode mode, Color fillColor)
        {
            this.angle = (angle % 360 + 360) % 360;
            this.mode = mode;
            this.fillColor = fillColor;
        }

        protected override AtalaImage PerformActualCommand(AtalaImage source, AtalaImage dest, Rectangle imageArea, ref ImageResults results)
        {
            var src = source.Bitmap;
            Bitmap bitmap;
            if (angle % 90 == 0)
            {
                // Quarter turns move the pixels one by one: libgdiplus's RotateFlip crashes on 24bpp bitmaps.
                int q = (int)(angle / 90);
                var s = new Pixels(src);
                bitmap = new Bitmap(q % 2 == 1 ? s.H : s.W, q % 2 == 1 ? s.W : s.H, src.PixelFormat);
                var d = new Pixels(bitmap);
                for (int y = 0; y < s.H; y++)
                {
                    for (int x = 0; x < s.W; x++)
                    {
                        int nx = q == 1 ? s.H - 1 - y : q == 2 ? s.W - 1 - x : q == 3 ? y : x;
                        int ny = q == 1 ? x : q == 2 ? s.H - 1 - y : q == 3 ? s.W - 1 - x : y;
                        Buffer.BlockCopy(s.D, (y * s.W + x) * s.Bpp, d.D, (ny * d.W + nx) * s.Bpp, s.Bpp);
                    }
                }
                d.Save();
            }
            else
            {
                double radians = angle * Math.PI / 180, cos = Math.Abs(Math.Cos(radians)), sin = Math.Abs(Math.Sin(radians));
                bitmap = new Bitmap((int)Math.Ceiling(src.Width * cos + src.Height * sin), (int)Math.Ceiling(src.Width * sin + src.Height * cos), src.PixelFormat);
                using (var g = Graphics.FromImage(bitmap))
                {
                    g.Clear(fillColor);
                    g.InterpolationMode = mode == ImageProcessing.InterpolationMode.BiLinear
                        ? System.Drawing.Drawing2D.InterpolationMode.Bilinear : System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    g.TranslateTransform(bitmap.Width / 2f, bitmap.Height / 2f);
                    g.RotateTransform((float)angle);
                    g.DrawImage(src, new RectangleF(-src.Width / 2f, -src.Height / 2f, src.Width, src.Height));
                }
            }
            return source.Derive(bitmap);
        }
    }

    /// <summary>Keeps the part of the image inside the rectangle (clipped to the image).</summary>
    public class CropCommand : ImageCommand
    {
        public CropCommand()
        {
        }

        public CropCommand(Rectangle rectangle) { Rectangle = rectangle; }

        public Rectangle Rectangle { get; set; }

        protected override AtalaImage PerformActualCommand(AtalaImage source, AtalaImage dest, Rectangle imageArea, ref ImageResults results)
        {
            var rectangle = Rectangle.Intersect(Rectangle, imageArea);
            if (rectangle.IsEmpty)
            {
                throw new ArgumentException("The crop rectangle lies outside the image.");
            }
            return source.Derive(source.Bitmap.Clone(rectangle, source.Bitmap.PixelFormat));
        }
    }
}
