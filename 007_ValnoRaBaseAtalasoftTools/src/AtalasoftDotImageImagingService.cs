using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using Atalasoft.Imaging;
using Atalasoft.Imaging.Codec;
using Atalasoft.Imaging.ImageProcessing;
using Atalasoft.Imaging.Metadata;
using ImageMagick;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.Imaging.ImagingServices;

namespace ValnoRa.Base.AtalasoftTools
{
    /// <summary>
    /// IImagingService that opens every image as an AtalasoftDotImageImage, so the image effect
    /// service can work on it.
    /// </summary>
    public class AtalasoftDotImageImagingService : IImagingService
    {
        /// <summary>
        /// Converts the file from its embedded profile (else the sourceColorContextUri profile, or
        /// sRGB where that file is missing, as off Windows) to the uri profile and saves it again
        /// as JPEG at jpegQuality, through Magick.NET.
        /// </summary>
        public void ApplyColorProfile(string path, Uri sourceColorContextUri, Uri uri, int jpegQuality)
        {
            using (var image = new MagickImage(path))
            {
                var source = File.Exists(sourceColorContextUri.LocalPath) ? new ColorProfile(sourceColorContextUri.LocalPath) : ColorProfiles.SRGB;
                image.TransformColorSpace(source, new ColorProfile(uri.LocalPath));
                image.Quality = (uint)jpegQuality;
                image.Write(path, MagickFormat.Jpeg);
            }
        }

        /// <summary>
        /// Null when the file carries no EXIF thumbnail.
        /// </summary>
        public IImage GetEmbeddedThumbnail(string path)
        {
            AtalaImage thumbnail = null;

            new MetadataContainer(path, 0, (sender, e) => thumbnail = new AtalaImage(e.Stream));

            return thumbnail == null ? null : new AtalasoftDotImageImage(thumbnail);
        }

        public Size GetImagePixelSize(string path)
        {
            var info = RegisteredDecoders.GetImageInfo(path);

            return new Size(info.Size.Width, info.Size.Height);
        }

        public IImage OpenImage(BitmapSource bitmapSource)
        {
            return new AtalasoftDotImageImage(null) { BitmapSource = bitmapSource };
        }

        public IImage OpenImage(System.Drawing.Bitmap bitmap)
        {
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                stream.Position = 0;

                return new AtalasoftDotImageImage(new AtalaImage(stream));
            }
        }

        public IImage OpenImage(string path)
        {
            return new AtalasoftDotImageImage(new AtalaImage(path), path);
        }

        /// <summary>
        /// Both dimensions are set, so the proportions follow decodePixelSize, not the file.
        /// </summary>
        public IImage OpenResizedImage(string path, Size decodePixelSize)
        {
            var size = new System.Drawing.Size(Convert.ToInt32(decodePixelSize.Width), Convert.ToInt32(decodePixelSize.Height));

            return new AtalasoftDotImageImage(AtalasoftDotImageUtils.ApplyCommand(new AtalaImage(path), new ResampleCommand(size)), path);
        }
    }
}
