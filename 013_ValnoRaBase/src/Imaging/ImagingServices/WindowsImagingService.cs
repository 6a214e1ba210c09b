/*
 * Implements IImagingService with WPF decoding. It reads pixel sizes and embedded thumbnails from
 * files, opens images at full size or with decode-time scaling, and wraps each result in a
 * WindowsImage.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ValnoRa.Base.Imaging.ImagingServices
{
    internal class WindowsImagingService : IImagingService
    {
        public void ApplyColorProfile(string path, Uri sourceColorContextUri, Uri uri, int jpegQuality)
        {
        }

        public IImage GetEmbeddedThumbnail(string path)
        {
            BitmapFrame bitmapFrame = null;

            using (FileStream stream = File.OpenRead(path))
            {
                // DelayCreation avoids decoding the full image, and the thumbnail is copied into a
                // WriteableBitmap before the stream closes at the end of the using block.
                bitmapFrame = BitmapFrame.Create(stream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.Default);

                if (bitmapFrame.Thumbnail != null)
                    return new WindowsImage(new WriteableBitmap(bitmapFrame.Thumbnail));

                return null;
            }
        }

        public Size GetImagePixelSize(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                BitmapFrame bitmapFrame = BitmapFrame.Create(stream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
                return new Size(bitmapFrame.PixelWidth, bitmapFrame.PixelHeight);
            }
        }

        public IImage OpenImage(BitmapSource bitmapSource)
        {
            return new WindowsImage(bitmapSource);
        }

        public IImage OpenImage(System.Drawing.Bitmap bitmap)
        {
            return null;
        }

        public IImage OpenImage(string path)
        {
            return new WindowsImage(path);
        }

        public IImage OpenResizedImage(string path, Size decodePixelSize)
        {
            BitmapImage bitmap = new BitmapImage();

            bitmap.BeginInit();
            // The Uri constructor needs an absolute path; a relative one throws
            // UriFormatException.
            bitmap.UriSource = new Uri(path);
            // Setting both decode width and height scales to exactly that size without keeping the
            // aspect ratio; Convert.ToInt32 rounds to the nearest integer with ties to even, so
            // 1000.5 becomes 1000.
            bitmap.DecodePixelWidth = Convert.ToInt32(decodePixelSize.Width);
            bitmap.DecodePixelHeight = Convert.ToInt32(decodePixelSize.Height);
            bitmap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.EndInit();

            return new WindowsImage(bitmap);
        }
    }
}
