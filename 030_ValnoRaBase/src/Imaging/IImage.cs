/*
 * Disposable contract around a WPF BitmapSource with its pixel size and a CMYK flag, plus void
 * editing operations: borders, white borders, auto-crop, crop, fine and plain rotation, resize,
 * and resolution. Clone and GetEmbeddedThumbnail each return another IImage. Save defaults to JPEG
 * at quality 90. SaveWithMetadata takes a source file name alongside the target and the dpi and
 * quality values.
 */
using System;
using System.Windows.Media.Imaging;

namespace ValnoRa.Base.Imaging
{
    public interface IImage : IDisposable
    {
        BitmapSource BitmapSource { get; set; }
        bool IsCmyk { get; }
        int PixelHeight { get; }
        int PixelWidth { get; }

        void ApplyBorders(int top, int left, int bottom, int right, bool extends);
        void ApplyWhiteBorders(System.Windows.Size size);
        /// <summary>
        /// Cuts away the white margins around the content.
        /// </summary>
        void AutoCrop();
        IImage Clone();
        void Crop(int x, int y, int width, int height);
        void FineRotate(double angle);
        IImage GetEmbeddedThumbnail();
        void Resize(System.Windows.Size maxSize);
        void Rotate(double angle);
        void SaveWithMetadata(string sourceFileNameWithMetadata, string fileName, int dpiX, int dpiY, int quality, bool colorSpace = false);
        void Save(string fileName, ImageFileFormat fileFormat = ImageFileFormat.Jpeg, int quality = 90);
        void SetResolution(int dpiX, int dpiY);
    }
}
