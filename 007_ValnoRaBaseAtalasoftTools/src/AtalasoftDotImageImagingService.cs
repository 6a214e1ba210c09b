using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using Atalasoft.Imaging;
using Atalasoft.Imaging.Codec;
using Atalasoft.Imaging.ImageProcessing;
using Atalasoft.Imaging.Metadata;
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
        /// No colour management is done here: the file is left as it is, as the Windows service
        /// leaves it.
        /// </summary>
        public void ApplyColorProfile(string path, Uri sourceColorContextUri, Uri uri, int jpegQuality)
        {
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
