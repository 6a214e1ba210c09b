// Stand-in for Leadtools.Codecs and Leadtools.WinForms (the SDK is not to be had): loading, saving and
// reading image information through System.Drawing, fitting a size into a rectangle and printing a page.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;

namespace Leadtools.Codecs
{
    public class CodecsJpegSaveOptions { public int QualityFactor { get; set; } }
    public class CodecsJpegOptions { public CodecsJpegSaveOptions Save { get; } = new CodecsJpegSaveOptions { QualityFactor = 2 }; }
    public class CodecsOptions { public CodecsJpegOptions Jpeg { get; } = new CodecsJpegOptions(); }

    public struct CodecsThumbnailOptions { public static CodecsThumbnailOptions Default { get { return new CodecsThumbnailOptions(); } } }

    public class CodecsImageInfo
    {
        public int Width { get; internal set; }
        public int Height { get; internal set; }
        /// <summary>True when the file's orientation tag turns the picture by 90 or 270 degrees.</summary>
        public bool IsRotated { get; internal set; }
    }

    public class RasterCodecs : IDisposable
    {
        public static void Startup() { }
        public static void Shutdown() { }

        public CodecsOptions Options { get; } = new CodecsOptions();

        public RasterImage Load(string fileName)
        {
            using (FileStream s = File.OpenRead(fileName))
                return Load(s);
        }

        public RasterImage Load(Stream stream)
        {
            using (Image image = Image.FromStream(stream))
                return new RasterImage(image);
        }

        /// <summary>
        /// Writes the image; 24 bits (or 0 for an image of 24 bits or less) gives a 24-bit RGB file,
        /// other depths a 32-bit one. JPEG quality factor 2 is the best, 255 the worst.
        /// </summary>
        public void Save(RasterImage image, Stream stream, RasterImageFormat format, int bitsPerPixel)
        {
            if (format == RasterImageFormat.Png && RasterSupport.IsLocked(RasterSupportType.PngSave))
                throw new InvalidOperationException("PNG save support is locked");
            if (format == RasterImageFormat.Jp2)
                throw new NotSupportedException("No JPEG 2000 codec");
            bool rgb = bitsPerPixel == 24 || (bitsPerPixel == 0 && image.BitsPerPixel <= 24);
            using (Bitmap b = image.Bitmap.Clone(new Rectangle(0, 0, image.Width, image.Height), rgb ? PixelFormat.Format24bppRgb : PixelFormat.Format32bppArgb))
            {
                b.SetResolution(image.XResolution, image.YResolution);
                if (format == RasterImageFormat.Jpeg)
                {
                    EncoderParameters p = new EncoderParameters(1);
                    p.Param[0] = new EncoderParameter(Encoder.Quality, (long)Math.Max(0, 100 - (Options.Jpeg.Save.QualityFactor - 2) * 100 / 253));
                    b.Save(stream, ImageCodecInfo.GetImageEncoders().First(e => e.FormatID == ImageFormat.Jpeg.Guid), p);
                }
                else
                    b.Save(stream, format == RasterImageFormat.Bmp ? ImageFormat.Bmp : format == RasterImageFormat.Gif ? ImageFormat.Gif
                        : format == RasterImageFormat.Png ? ImageFormat.Png : ImageFormat.Tiff);
            }
        }

        public void Save(RasterImage image, string fileName, RasterImageFormat format, int bitsPerPixel)
        {
            using (MemoryStream s = new MemoryStream())
            {
                Save(image, s, format, bitsPerPixel);
                File.WriteAllBytes(fileName, s.ToArray());
            }
        }

        /// <summary>The thumbnail stored in the file's EXIF data; throws when there is none.</summary>
        public RasterImage ReadThumbnail(string fileName, CodecsThumbnailOptions options, int pageNumber)
        {
            using (Image image = Image.FromFile(fileName))
            using (MemoryStream s = new MemoryStream(image.PropertyItems.First(p => p.Id == 0x501B).Value))
                return Load(s);
        }

        public CodecsImageInfo GetInformation(string fileName, bool totalPages, int pageNumber)
        {
            using (FileStream s = File.OpenRead(fileName))
            using (Image image = Image.FromStream(s, false, false))
            {
                PropertyItem orientation = image.PropertyItems.FirstOrDefault(p => p.Id == 0x0112);
                return new CodecsImageInfo { Width = image.Width, Height = image.Height, IsRotated = orientation != null && orientation.Value[0] >= 5 };
            }
        }

        public void Dispose() { }
    }
}

namespace Leadtools.WinForms
{
    public static class RasterImageList
    {
        /// <summary>The largest rectangle of the image's aspect ratio that fits in rect, centred in it.</summary>
        public static Rectangle GetFixedAspectRatioImageRectangle(int width, int height, Rectangle rect)
        {
            if (width <= 0 || height <= 0) return new Rectangle(rect.Location, Size.Empty);
            double scale = Math.Min((double)rect.Width / width, (double)rect.Height / height);
            int w = (int)Math.Round(width * scale), h = (int)Math.Round(height * scale);
            return new Rectangle(rect.X + (rect.Width - w) / 2, rect.Y + (rect.Height - h) / 2, w, h);
        }
    }

    public class RasterImagePrinter
    {
        public RasterPaintSizeMode SizeMode { get; set; }
        public RasterPaintAlignMode HorizontalAlignMode { get; set; }
        public RasterPaintAlignMode VerticalAlignMode { get; set; }
        public bool UseDpi { get; set; }
        public Rectangle ImageRectangle { get; set; }
        public RectangleF PageRectangle { get; set; }
        public RasterPaintProperties PaintProperties { get; set; }

        /// <summary>Draws the image at its DPI size (or one pixel per hundredth of an inch), centred on the page.</summary>
        public void Print(RasterImage image, int pageNumber, PrintPageEventArgs e)
        {
            float w = UseDpi ? image.Width * 100f / image.XResolution : image.Width;
            float h = UseDpi ? image.Height * 100f / image.YResolution : image.Height;
            Rectangle page = e.PageBounds;
            e.Graphics.DrawImage(image.Bitmap, page.X + (page.Width - w) / 2, page.Y + (page.Height - h) / 2, w, h);
        }
    }
}
