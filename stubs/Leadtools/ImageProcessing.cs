// Stand-in for the LEADTOOLS image-processing commands (the SDK is not to be had): each command
// changes a RasterImage (within its region when one is set) with System.Drawing and plain pixel work.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using DColor = System.Drawing.Color;

namespace Leadtools.ImageProcessing
{
    public enum RasterColorChannel { Master }
    public enum ColorResolutionCommandMode { InPlace, CreateDestinationImage }
    public enum ColorResolutionCommandPaletteFlags { None }
    [Flags] public enum RotateCommandFlags { None = 0, Resize = 1 }
    [Flags]
    public enum CombineFastCommandFlags
    {
        Destination0 = 0, OperationOr = 0x10, OperationMinimum = 0x20, OperationMultiply = 0x40,
        OperationAdd = 0x80, OperationSubtractSource = 0x100, OperationSubtractDestination = 0x200
    }

    public abstract class RasterCommand
    {
        public abstract void Run(RasterImage image);
    }

    public class FillCommand : RasterCommand
    {
        public FillCommand() { }
        public FillCommand(RasterColor color) { Color = color; }
        public RasterColor Color { get; set; }
        public override void Run(RasterImage image) { image.Map(c => Color.ToColor()); }
    }

    /// <summary>
    /// Combines the source (from SourcePoint) into DestinationRectangle of DestinationImage, channel
    /// by channel: OR, minimum, product, sum, destination minus source or source minus destination.
    /// </summary>
    public class CombineFastCommand : RasterCommand
    {
        public RasterImage DestinationImage { get; set; }
        public Rectangle DestinationRectangle { get; set; }
        public Point SourcePoint { get; set; }
        public CombineFastCommandFlags Flags { get; set; }

        public override void Run(RasterImage image)
        {
            RasterImage dst = DestinationImage;
            int[] d = dst.GetPixels(), s = image.GetPixels();
            Rectangle r = Rectangle.Intersect(DestinationRectangle, new Rectangle(0, 0, dst.Width, dst.Height));
            for (int y = r.Top; y < r.Bottom; y++)
                for (int x = r.Left; x < r.Right; x++)
                {
                    int sx = SourcePoint.X + x - DestinationRectangle.X, sy = SourcePoint.Y + y - DestinationRectangle.Y, di = y * dst.Width + x;
                    if (sx < 0 || sy < 0 || sx >= image.Width || sy >= image.Height || !dst.InRegion(di)) continue;
                    DColor a = DColor.FromArgb(d[di]), b = DColor.FromArgb(s[sy * image.Width + sx]);
                    d[di] = DColor.FromArgb(a.A, Op(a.R, b.R), Op(a.G, b.G), Op(a.B, b.B)).ToArgb();
                }
            dst.SetPixels(d);
        }

        private int Op(int d, int s)
        {
            if ((Flags & CombineFastCommandFlags.OperationMinimum) != 0) return Math.Min(d, s);
            if ((Flags & CombineFastCommandFlags.OperationMultiply) != 0) return d * s / 255;
            if ((Flags & CombineFastCommandFlags.OperationAdd) != 0) return Math.Min(255, d + s);
            if ((Flags & CombineFastCommandFlags.OperationSubtractSource) != 0) return Math.Max(0, d - s);
            if ((Flags & CombineFastCommandFlags.OperationSubtractDestination) != 0) return Math.Max(0, s - d);
            return d | s;
        }
    }

    /// <summary>Below 32 bits the alpha becomes opaque; 8 bits or less gives grey, 1 bit black and white.</summary>
    public class ColorResolutionCommand : RasterCommand
    {
        public ColorResolutionCommand() { }
        public ColorResolutionCommand(ColorResolutionCommandMode mode, int bitsPerPixel, RasterByteOrder order, RasterDitheringMethod ditheringMethod,
            ColorResolutionCommandPaletteFlags paletteFlags, RasterColor[] palette)
        {
            Mode = mode;
            BitsPerPixel = bitsPerPixel;
        }
        public ColorResolutionCommandMode Mode { get; set; }
        public int BitsPerPixel { get; set; }
        public RasterByteOrder Order { get; set; }
        public RasterDitheringMethod DitheringMethod { get; set; }
        public ColorResolutionCommandPaletteFlags PaletteFlags { get; set; }
        public RasterImage DestinationImage { get; set; }
        public void SetPalette(RasterColor[] palette) { }

        public override void Run(RasterImage image)
        {
            RasterImage target = Mode == ColorResolutionCommandMode.InPlace ? image : (DestinationImage = new RasterImage(image) { Region = null });
            int bpp = BitsPerPixel;
            target.Map(c =>
            {
                int grey = (c.R * 30 + c.G * 59 + c.B * 11) / 100;
                if (bpp == 1) grey = grey < 128 ? 0 : 255;
                return bpp <= 8 ? DColor.FromArgb(grey, grey, grey) : DColor.FromArgb(bpp < 32 ? 255 : c.A, c);
            });
            target.BitsPerPixel = bpp;
        }
    }

    public class SizeCommand : RasterCommand
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public RasterSizeFlags Flags { get; set; }

        public override void Run(RasterImage image)
        {
            Bitmap b = new Bitmap(Width, Height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(b))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.DrawImage(image.Bitmap, 0, 0, Width, Height);
            }
            image.Replace(b);
        }
    }

    public class CropCommand : RasterCommand
    {
        public CropCommand(Rectangle rectangle) { Rectangle = rectangle; }
        public Rectangle Rectangle { get; set; }

        public override void Run(RasterImage image)
        {
            Rectangle r = Rectangle.Intersect(Rectangle, new Rectangle(0, 0, image.Width, image.Height));
            image.Replace(image.Bitmap.Clone(r, PixelFormat.Format32bppArgb));
        }
    }

    /// <summary>Angle in hundredths of a degree, clockwise; Resize enlarges the image to hold all of it.</summary>
    public class RotateCommand : RasterCommand
    {
        public RotateCommand(int angle, RotateCommandFlags flags, RasterColor fillColor) { Angle = angle; Flags = flags; FillColor = fillColor; }
        public int Angle { get; set; }
        public RotateCommandFlags Flags { get; set; }
        public RasterColor FillColor { get; set; }

        public override void Run(RasterImage image)
        {
            double a = Angle / 100.0 * Math.PI / 180;
            int w = image.Width, h = image.Height;
            if ((Flags & RotateCommandFlags.Resize) != 0)
            {
                w = (int)Math.Ceiling(Math.Abs(image.Width * Math.Cos(a)) + Math.Abs(image.Height * Math.Sin(a)));
                h = (int)Math.Ceiling(Math.Abs(image.Width * Math.Sin(a)) + Math.Abs(image.Height * Math.Cos(a)));
            }
            Draw(image, w, h, FillColor, g =>
            {
                g.TranslateTransform(w / 2f, h / 2f);
                g.RotateTransform(Angle / 100f);
                g.TranslateTransform(-image.Width / 2f, -image.Height / 2f);
            });
        }

        internal static void Draw(RasterImage image, int width, int height, RasterColor fill, Action<Graphics> transform)
        {
            Bitmap b = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(b))
            {
                g.Clear(fill.ToColor());
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                transform(g);
                g.DrawImage(image.Bitmap, 0, 0, image.Width, image.Height);
            }
            image.Replace(b);
        }
    }

    /// <summary>Angle in hundredths of a degree; the image widens (or heightens) to hold the sheared picture.</summary>
    public class ShearCommand : RasterCommand
    {
        public int Angle { get; set; }
        public bool Horizontal { get; set; }
        public RasterColor FillColor { get; set; }

        public override void Run(RasterImage image)
        {
            float t = (float)Math.Tan(Angle / 100.0 * Math.PI / 180);
            int extra = (int)Math.Ceiling(Math.Abs(t) * (Horizontal ? image.Height : image.Width));
            float offset = t < 0 ? extra : 0;
            RotateCommand.Draw(image, image.Width + (Horizontal ? extra : 0), image.Height + (Horizontal ? 0 : extra), FillColor,
                g => g.Transform = Horizontal ? new Matrix(1, 0, t, 1, offset, 0) : new Matrix(1, t, 0, 1, 0, offset));
        }
    }

    public class SetAlphaValuesCommand : RasterCommand
    {
        public int Alpha { get; set; }
        public override void Run(RasterImage image) { image.Map(c => DColor.FromArgb(RasterImage.Clamp(Alpha), c)); }
    }
}

namespace Leadtools.ImageProcessing.Core
{
    /// <summary>Each channel takes the median of the Dimension x Dimension square around the pixel.</summary>
    public class MedianCommand : RasterCommand
    {
        public MedianCommand(int dimension) { Dimension = dimension; }
        public int Dimension { get; set; }
        public override void Run(RasterImage image) { image.Neighbourhood(Dimension / 2, (v, c) => { v.Sort(); return v[v.Count / 2]; }); }
    }

    /// <summary>Cuts the border whose channels differ from the top-left pixel by no more than Threshold.</summary>
    public class AutoCropCommand : RasterCommand
    {
        public int Threshold { get; set; }

        public override void Run(RasterImage image)
        {
            int[] p = image.GetPixels();
            DColor bg = DColor.FromArgb(p[0]);
            int left = image.Width, top = image.Height, right = -1, bottom = -1;
            for (int i = 0; i < p.Length; i++)
            {
                DColor c = DColor.FromArgb(p[i]);
                if (Math.Abs(c.R - bg.R) <= Threshold && Math.Abs(c.G - bg.G) <= Threshold && Math.Abs(c.B - bg.B) <= Threshold) continue;
                int x = i % image.Width, y = i / image.Width;
                left = Math.Min(left, x); right = Math.Max(right, x); top = Math.Min(top, y); bottom = Math.Max(bottom, y);
            }
            if (right >= 0)
                new CropCommand(Rectangle.FromLTRB(left, top, right + 1, bottom + 1)).Run(image);
        }
    }
}

namespace Leadtools.ImageProcessing.Effects
{
    /// <summary>Sharpness from -1000 to 1000: each channel moves away from (or towards) its 3x3 mean.</summary>
    public class SharpenCommand : RasterCommand
    {
        public SharpenCommand(int sharpness) { Sharpness = sharpness; }
        public int Sharpness { get; set; }
        public override void Run(RasterImage image) { image.Neighbourhood(1, (v, c) => c + (c - v.Average()) * Sharpness / 500.0); }
    }

    /// <summary>Adds a random value within +/- Range (0 to 1000 of full scale) to each channel.</summary>
    public class AddNoiseCommand : RasterCommand
    {
        public int Range { get; set; }
        public RasterColorChannel Channel { get; set; }

        public override void Run(RasterImage image)
        {
            Random random = new Random();
            double r = Range * 255 / 1000.0;
            image.MapChannels((ch, v) => v + (random.NextDouble() * 2 - 1) * r);
        }
    }

    /// <summary>Blends SourceImage into the image inside DestinationRectangle, weighted by the grey level of MaskImage.</summary>
    public class FeatherAlphaBlendCommand : RasterCommand
    {
        public RasterImage SourceImage { get; set; }
        public RasterImage MaskImage { get; set; }
        public Point SourcePoint { get; set; }
        public Rectangle DestinationRectangle { get; set; }

        public override void Run(RasterImage image)
        {
            int[] d = image.GetPixels(), s = SourceImage.GetPixels(), m = MaskImage.GetPixels();
            Rectangle r = Rectangle.Intersect(DestinationRectangle, new Rectangle(0, 0, image.Width, image.Height));
            for (int y = r.Top; y < r.Bottom; y++)
                for (int x = r.Left; x < r.Right; x++)
                {
                    int rx = x - DestinationRectangle.X, ry = y - DestinationRectangle.Y, sx = SourcePoint.X + rx, sy = SourcePoint.Y + ry;
                    if (sx >= SourceImage.Width || sy >= SourceImage.Height || rx >= MaskImage.Width || ry >= MaskImage.Height) continue;
                    double w = DColor.FromArgb(m[ry * MaskImage.Width + rx]).R / 255.0;
                    DColor a = DColor.FromArgb(d[y * image.Width + x]), b = DColor.FromArgb(s[sy * SourceImage.Width + sx]);
                    d[y * image.Width + x] = DColor.FromArgb(a.A, RasterImage.Clamp(a.R * (1 - w) + b.R * w),
                        RasterImage.Clamp(a.G * (1 - w) + b.G * w), RasterImage.Clamp(a.B * (1 - w) + b.B * w)).ToArgb();
                }
            image.SetPixels(d);
        }
    }
}
