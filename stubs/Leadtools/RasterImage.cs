// Stand-in for the LEADTOOLS core types (the SDK is not to be had): a RasterImage kept as a 32-bit
// System.Drawing bitmap with an optional region, and the colours, enums and settings the callers use.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Leadtools
{
    public enum RasterMemoryFlags { Conventional }
    public enum RasterByteOrder { Bgr }
    public enum RasterViewPerspective { TopLeft }
    public enum RasterDitheringMethod { None }
    public enum RasterSizeFlags { Bicubic }
    public enum RasterImageFormat { Bmp, Gif, Jpeg, Jp2, Png, Tif }
    public enum RasterRegionCombineMode { Set, SetNot }
    public enum RasterSupportType { PngSave }
    public enum RasterPaintSizeMode { None }
    public enum RasterPaintAlignMode { Center }
    public enum RasterPaintEngine { Gdi }
    [Flags] public enum RasterPaintDisplayModeFlags { None = 0, UseTransparency = 1 }

    public struct RasterPaintProperties
    {
        public static RasterPaintProperties Default { get { return new RasterPaintProperties(); } }
        public RasterPaintEngine PaintEngine { get; set; }
        public RasterPaintDisplayModeFlags PaintDisplayMode { get; set; }
    }

    /// <summary>
    /// Feature unlocking. This stand-in holds no keys: every feature stays locked, so PNG saving is
    /// refused as the SDK does without a valid key.
    /// </summary>
    public static class RasterSupport
    {
        public static void Unlock(RasterSupportType type, string key) { }
        public static bool IsLocked(RasterSupportType type) { return true; }
    }

    public struct RasterColor
    {
        public RasterColor(Color color) : this() { A = color.A; R = color.R; G = color.G; B = color.B; }
        public RasterColor(int r, int g, int b) : this() { A = 255; R = r; G = g; B = b; }
        public int A { get; private set; }
        public int R { get; private set; }
        public int G { get; private set; }
        public int B { get; private set; }
        public static RasterColor FromGdiPlusColor(Color color) { return new RasterColor(color); }
        public int ToArgb() { return Color.FromArgb(A, R, G, B).ToArgb(); }
        internal Color ToColor() { return Color.FromArgb(A, R, G, B); }
    }

    /// <summary>Hue 0 to 359, saturation and value 0 to 255.</summary>
    public struct RasterHsvColor
    {
        public RasterHsvColor(int h, int s, int v) : this() { H = h; S = s; V = v; }
        public int H { get; private set; }
        public int S { get; private set; }
        public int V { get; private set; }
    }

    public class RasterGdiPlusGraphicsContainer
    {
        internal RasterGdiPlusGraphicsContainer(Graphics graphics) { Graphics = graphics; }
        public Graphics Graphics { get; private set; }
    }

    public class RasterImage : IDisposable
    {
        internal Bitmap Bitmap;
        /// <summary>Selected pixels, row by row; null when no region is set (the whole image).</summary>
        internal bool[] Region;

        public RasterImage(Image image)
            : this(new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb), Image.GetPixelFormatSize(image.PixelFormat))
        {
            using (Graphics g = Graphics.FromImage(Bitmap))
                g.DrawImage(image, 0, 0, image.Width, image.Height);
            if (image.HorizontalResolution > 0)
            {
                XResolution = (int)Math.Round(image.HorizontalResolution);
                YResolution = (int)Math.Round(image.VerticalResolution);
            }
        }

        public RasterImage(RasterImage image) : this(new Bitmap(image.Bitmap), image.BitsPerPixel)
        {
            XResolution = image.XResolution;
            YResolution = image.YResolution;
            Transparent = image.Transparent;
            Region = image.Region == null ? null : (bool[])image.Region.Clone();
        }

        public RasterImage(RasterMemoryFlags flags, int width, int height, int bitsPerPixel, RasterByteOrder order,
            RasterViewPerspective viewPerspective, RasterColor[] palette, IntPtr userData, long userDataLength)
            : this(new Bitmap(width, height, PixelFormat.Format32bppArgb), bitsPerPixel) { }

        internal RasterImage(Bitmap bitmap, int bitsPerPixel)
        {
            Bitmap = bitmap;
            BitsPerPixel = bitsPerPixel;
            XResolution = YResolution = 96;
        }

        public int Width { get { return Bitmap.Width; } }
        public int Height { get { return Bitmap.Height; } }
        public int ImageWidth { get { return Width; } }
        public int ImageHeight { get { return Height; } }
        public int BitsPerPixel { get; internal set; }
        public int XResolution { get; set; }
        public int YResolution { get; set; }
        public bool Transparent { get; set; }
        public int Page { get { return 1; } }

        public Image ConvertToGdiPlusImage() { return new Bitmap(Bitmap); }
        public RasterGdiPlusGraphicsContainer CreateGdiPlusGraphics() { return new RasterGdiPlusGraphicsContainer(Graphics.FromImage(Bitmap)); }
        public RasterColor GetPixelColor(int row, int column) { return new RasterColor(Bitmap.GetPixel(column, row)); }
        public RasterImage Clone() { return new RasterImage(this); }
        public Point PointToImage(RasterViewPerspective viewPerspective, Point point) { return point; }
        public void Dispose() { Bitmap.Dispose(); }

        /// <summary>An 8-bit grey image of the alpha channel.</summary>
        public RasterImage CreateAlphaImage()
        {
            RasterImage alpha = new RasterImage(this) { Region = null, BitsPerPixel = 8 };
            alpha.Map(c => Color.FromArgb(c.A, c.A, c.A));
            return alpha;
        }

        /// <summary>Takes the alpha channel from the grey level of the mask (white opaque).</summary>
        public void SetAlphaImage(RasterImage mask)
        {
            int[] p = GetPixels(), m = mask.GetPixels();
            for (int y = 0; y < Math.Min(Height, mask.Height); y++)
                for (int x = 0; x < Math.Min(Width, mask.Width); x++)
                {
                    Color c = Color.FromArgb(p[y * Width + x]);
                    p[y * Width + x] = Color.FromArgb(Color.FromArgb(m[y * mask.Width + x]).R, c).ToArgb();
                }
            SetPixels(p);
            BitsPerPixel = 32;
        }

        /// <summary>A 1-bit mask: white inside the region, black outside.</summary>
        public RasterImage CreateMaskFromRegion()
        {
            RasterImage mask = new RasterImage(new Bitmap(Width, Height, PixelFormat.Format32bppArgb), 1);
            int[] p = new int[Width * Height];
            for (int i = 0; i < p.Length; i++)
                p[i] = (Region == null || Region[i] ? Color.White : Color.Black).ToArgb();
            mask.SetPixels(p);
            return mask;
        }

        public void MakeRegionEmpty() { Region = null; }

        public void AddColorRgbRangeToRegion(RasterColor lower, RasterColor upper, RasterRegionCombineMode mode)
        {
            SetRegion(c => c.R >= lower.R && c.R <= upper.R && c.G >= lower.G && c.G <= upper.G && c.B >= lower.B && c.B <= upper.B, mode);
        }

        public void AddColorHsvRangeToRegion(RasterHsvColor lower, RasterHsvColor upper, RasterRegionCombineMode mode)
        {
            SetRegion(c =>
            {
                float h = c.GetHue(), s = c.GetSaturation() * 255, v = Math.Max(c.R, Math.Max(c.G, c.B));
                return h >= lower.H && h <= upper.H && s >= lower.S && s <= upper.S && v >= lower.V && v <= upper.V;
            }, mode);
        }

        /// <summary>
        /// Selects the pixels joined to (x, y) whose channels lie within the seed colour minus
        /// lower and plus upper.
        /// </summary>
        public void AddMagicWandToRegion(int x, int y, RasterColor lower, RasterColor upper, RasterRegionCombineMode mode)
        {
            int[] p = GetPixels();
            Color seed = Color.FromArgb(p[y * Width + x]);
            bool[] area = new bool[p.Length];
            Stack<int> todo = new Stack<int>();
            todo.Push(y * Width + x);
            while (todo.Count > 0)
            {
                int i = todo.Pop();
                if (area[i]) continue;
                Color c = Color.FromArgb(p[i]);
                if (c.R < seed.R - lower.R || c.R > seed.R + upper.R || c.G < seed.G - lower.G || c.G > seed.G + upper.G
                    || c.B < seed.B - lower.B || c.B > seed.B + upper.B) continue;
                area[i] = true;
                int px = i % Width;
                if (px > 0) todo.Push(i - 1);
                if (px < Width - 1) todo.Push(i + 1);
                if (i >= Width) todo.Push(i - Width);
                if (i + Width < p.Length) todo.Push(i + Width);
            }
            for (int i = 0; i < area.Length; i++)
                area[i] ^= mode == RasterRegionCombineMode.SetNot;
            Region = area;
        }

        private void SetRegion(Func<Color, bool> selected, RasterRegionCombineMode mode)
        {
            int[] p = GetPixels();
            Region = new bool[p.Length];
            for (int i = 0; i < p.Length; i++)
                Region[i] = selected(Color.FromArgb(p[i])) ^ (mode == RasterRegionCombineMode.SetNot);
        }

        internal bool InRegion(int i) { return Region == null || Region[i]; }

        internal int[] GetPixels()
        {
            BitmapData d = Bitmap.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            int[] p = new int[Width * Height];
            Marshal.Copy(d.Scan0, p, 0, p.Length);
            Bitmap.UnlockBits(d);
            return p;
        }

        internal void SetPixels(int[] p)
        {
            BitmapData d = Bitmap.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            Marshal.Copy(p, 0, d.Scan0, p.Length);
            Bitmap.UnlockBits(d);
        }

        /// <summary>Replaces every pixel of the region by f of it.</summary>
        internal void Map(Func<Color, Color> f)
        {
            int[] p = GetPixels();
            for (int i = 0; i < p.Length; i++)
                if (InRegion(i))
                    p[i] = f(Color.FromArgb(p[i])).ToArgb();
            SetPixels(p);
        }

        /// <summary>Replaces each colour channel (0 red, 1 green, 2 blue) of the region by f(channel, value).</summary>
        internal void MapChannels(Func<int, int, double> f)
        {
            Map(c => Color.FromArgb(c.A, Clamp(f(0, c.R)), Clamp(f(1, c.G)), Clamp(f(2, c.B))));
        }

        /// <summary>
        /// Replaces each colour channel of the region by f(values of that channel in the square of
        /// the given radius around the pixel, value of the pixel).
        /// </summary>
        internal void Neighbourhood(int radius, Func<List<int>, int, double> f)
        {
            int[] p = GetPixels(), q = (int[])p.Clone();
            List<int> values = new List<int>();
            for (int i = 0; i < p.Length; i++)
            {
                if (!InRegion(i)) continue;
                int x = i % Width, y = i / Width;
                int[] c = new int[3];
                for (int ch = 0; ch < 3; ch++)
                {
                    values.Clear();
                    for (int ny = Math.Max(0, y - radius); ny <= Math.Min(Height - 1, y + radius); ny++)
                        for (int nx = Math.Max(0, x - radius); nx <= Math.Min(Width - 1, x + radius); nx++)
                            values.Add((p[ny * Width + nx] >> (16 - 8 * ch)) & 255);
                    c[ch] = Clamp(f(values, (p[i] >> (16 - 8 * ch)) & 255));
                }
                q[i] = Color.FromArgb((p[i] >> 24) & 255, c[0], c[1], c[2]).ToArgb();
            }
            SetPixels(q);
        }

        internal void Replace(Bitmap bitmap)
        {
            Bitmap.Dispose();
            Bitmap = bitmap;
            Region = null;
        }

        internal static int Clamp(double v) { return v < 0 ? 0 : v > 255 ? 255 : (int)Math.Round(v); }
    }
}
