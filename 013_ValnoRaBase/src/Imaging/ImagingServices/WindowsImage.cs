/*
 * Wraps a WPF BitmapSource as an IImage. Crop, Resize and Rotate each replace the current source
 * with a new CroppedBitmap or TransformedBitmap built on the previous one, so PixelWidth and
 * PixelHeight report the latest result. Meanwhile originalSource and embeddedThumbnail keep what
 * was there at construction. Save encodes the current source as JPEG or PNG through a temporary
 * file, under a lock shared by all instances.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Point = System.Windows.Point;
using Matrix = System.Windows.Media.Matrix;
using PixelFormat = System.Windows.Media.PixelFormat;
using PixelFormats = System.Windows.Media.PixelFormats;
using Size = System.Windows.Size;

namespace ValnoRa.Base.Imaging.ImagingServices
{
    internal class WindowsImage : IImage
    {
        /// <summary>
        /// Static, so Save calls from every instance run one at a time; targets such as a.jpg and
        /// a.png share the temporary name a.tmp.
        /// </summary>
        private static object uniqueLock = new object();

        private readonly BitmapSource embeddedThumbnail;
        private readonly BitmapSource originalSource;

        private BitmapSource source;

        public WindowsImage(string path)
        {
            BitmapImage bitmap = null;

            using (FileStream stream = File.OpenRead(path))
            {
                bitmap = new BitmapImage();

                bitmap.BeginInit();
                bitmap.StreamSource = stream;
                bitmap.CreateOptions = BitmapCreateOptions.None;
                // OnLoad decodes the whole file during EndInit, which lets the stream close at the
                // end of the using block while the bitmap stays usable.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.EndInit();
            }

            if (bitmap.CanFreeze)
                bitmap.Freeze();

            source = bitmap;
            // Wrapping the bitmap in a BitmapFrame exposes the thumbnail embedded in the file,
            // which may be null.
            embeddedThumbnail = BitmapFrame.Create(bitmap).Thumbnail;
            originalSource = bitmap;
        }

        public WindowsImage(BitmapSource bitmapSource)
            : this(BitmapFrame.Create(bitmapSource))
        {
        }

        public WindowsImage(BitmapFrame bitmapFrame)
        {
            source = bitmapFrame;
            embeddedThumbnail = bitmapFrame.Thumbnail;
            originalSource = source;
        }

        public BitmapSource BitmapSource
        {
            get
            {
                return source;
            }

            set
            {
                source = value;
            }
        }

        public bool IsCmyk
        {
            get
            {
                return false;
            }
        }

        public int PixelHeight
        {
            get
            {
                return source.PixelHeight;
            }
        }

        public int PixelWidth
        {
            get
            {
                return source.PixelWidth;
            }
        }

        public void ApplyBorders(int top, int left, int bottom, int right, bool extends)
        {
        }

        public void ApplyWhiteBorders(Size size)
        {
        }

        public void AutoCrop()
        {
        }

        public IImage Clone()
        {
            return null;
        }

        public void Crop(int x, int y, int width, int height)
        {
            // Names the WPF Int32Rect in full, because ValnoRa.Base.Imaging defines its own
            // Int32Rect that would otherwise be chosen; coordinates are pixels of the current
            // source.
            source = new CroppedBitmap(source, new System.Windows.Int32Rect(x, y, width, height));
        }

        public void Dispose()
        {
        }

        public void Draw(System.Drawing.Graphics g, Rectangle destRect)
        {
        }

        public void FineRotate(double angle)
        {
        }

        public IImage GetEmbeddedThumbnail()
        {
            if (embeddedThumbnail != null)
                return new WindowsImage(embeddedThumbnail);

            return null;
        }

        public void Resize(System.Windows.Size maxSize)
        {
            Size originalSize = new Size(source.PixelWidth, source.PixelHeight);
            // Scale factors are the new size over the current size on each axis; for example, if
            // GetInnerSize yields 1000x750 for a 4000x3000 image, both axes scale by 0.25.
            Size size = SizeUtils.GetInnerSize(originalSize, maxSize);

            source = new TransformedBitmap(source, new ScaleTransform(size.Width / originalSize.Width, size.Height / originalSize.Height));
        }

        public void Rotate(double angle)
        {
            // TransformedBitmap accepts only rotations in multiples of 90 degrees.
            source = new TransformedBitmap(source, new RotateTransform(angle));
        }

        public void Save(string fileName, ImageFileFormat fileFormat = ImageFileFormat.Jpeg, int quality = 90)
        {
            lock (uniqueLock)
            {
                // Encoding goes to a file whose extension is changed to .tmp, for example
                // photo.jpg to photo.tmp, and only the fully written file replaces the target.
                string path = Path.ChangeExtension(fileName, ".tmp");

                // Any picks the format from the target's extension: .png in any letter case gives
                // PNG, and everything else gives JPEG.
                if (fileFormat == ImageFileFormat.Any)
                    fileFormat = GetImageFileFormatByOriginalFileName(fileName);

                BitmapEncoder encoder = GetBitmapEncoderFromImageFileFormat(fileFormat);
                encoder.Frames.Add(BitmapFrame.Create(source));

                using (Stream stream = File.Create(path))
                {
                    encoder.Save(stream);
                }

                if (File.Exists(fileName)) File.Delete(fileName);
                File.Move(path, fileName);
            }
        }

        public void SaveWithMetadata(string sourceFileNameWithMetadata, string fileName, int dpiX, int dpiY, int quality, bool colorSpace)
        {
            // Always throws, so ImagePreparer.PrepareToFile with CopyMetadata set fails when given
            // this type.
            throw new NotSupportedException();
        }

        public void SetResolution(int dpiX, int dpiY)
        {
        }

        public System.Drawing.Image ToGdiPlusImage()
        {
            return null;
        }

        private BitmapEncoder GetBitmapEncoderFromImageFileFormat(ImageFileFormat fileFormat)
        {
            switch (fileFormat)
            {
                case ImageFileFormat.Png:
                    return new PngBitmapEncoder();
            }

            return new JpegBitmapEncoder();
        }

        private ImageFileFormat GetImageFileFormatByOriginalFileName(string path)
        {
            string extension = Path.GetExtension(path);

            if (extension.Equals(".png", StringComparison.OrdinalIgnoreCase))
                return ImageFileFormat.Png;

            return ImageFileFormat.Jpeg;
        }
    }
}
