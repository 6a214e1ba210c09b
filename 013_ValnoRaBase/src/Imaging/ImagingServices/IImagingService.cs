using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ValnoRa.Base.Imaging.ImagingServices
{
    /// <summary>
    /// Opens and inspects images; ImagingUtils asks the ServiceManager for it.
    /// </summary>
    public interface IImagingService
    {
        void ApplyColorProfile(string path, Uri sourceColorContextUri, Uri uri, int jpegQuality);
        IImage GetEmbeddedThumbnail(string path);
        Size GetImagePixelSize(string path);
        IImage OpenImage(BitmapSource bitmapSource);
        IImage OpenImage(System.Drawing.Bitmap bitmap);
        IImage OpenImage(string path);
        IImage OpenResizedImage(string path, Size decodePixelSize);
    }
}
