using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ValnoRa.Base.Logging;
using JpegLib;
using ValnoRa.Base.Utils;

namespace ValnoRa.Base.Imaging
{
    public class ImageResizer
    {
        private static int[] GetDownsampledPixelData(Stream stream, int maxImageSize, MetaDataHandler metaDataHandler,
            out Size originalSize, out Size newSize, int rotation = 0)
        {
            Size empty = originalSize = newSize = new Size();
            int[] pixelData;

            try
            {
#if !WINDOWS_PHONE
                TransformGroup trasformationGroup = null;
#endif

                BitmapSource sourceImage = new BitmapImage();
                stream.Seek(0, SeekOrigin.Begin);
                sourceImage.SetSource(stream);

                if (rotation != 0)
                {
                    sourceImage = ImagingUtils.GetRotatedImage(sourceImage, rotation);
                }

                var width = sourceImage.PixelWidth;
                var height = sourceImage.PixelHeight;

                originalSize = newSize = new Size(width, height);

                if (height <= maxImageSize && width <= maxImageSize)
                {
                    var bitmap = new WriteableBitmap(sourceImage);
                    bitmap.Invalidate();
                    pixelData = bitmap.Pixels;
                    newSize = new Size((int)originalSize.Width, (int)originalSize.Height);
                }
                else
                {
                    metaDataHandler.SaveMetadata(stream);

                    if (width > height)
                    {
                        var ratio = (double)height / width;
                        width = maxImageSize;
                        height = (int)(maxImageSize * ratio + 0.5);
                    }
                    else
                    {
                        var ratio = (double)width / height;
                        height = maxImageSize;
                        width = (int)(maxImageSize * ratio + 0.5);
                    }

                    newSize = new Size(width, height);

                    var image = new Image
                    {
                        Height = height,
                        Width = width,
                        Source = sourceImage
                    };

                    var bitmap = new WriteableBitmap(image
#if !WINDOWS_PHONE
                    , trasformationGroup
#endif
                    );
                    bitmap.Invalidate();
                    pixelData = bitmap.Pixels;
                }
            }
            catch (Exception ex)
            {
                LogManager.GenericLogger.Error(ex);
                pixelData = null;
            }

            return pixelData;
        }

        public static bool IsResizableImageExtension(string fileExtension)
        {
            var fileExtensionUpperCase = fileExtension.ToUpper();

            return fileExtensionUpperCase.Contains(".JPG") ||
                   fileExtensionUpperCase.Contains(".JPEG") ||
                   fileExtensionUpperCase.Contains(".JPE") ||
                   fileExtensionUpperCase.Contains(".JFIF") ||
                   fileExtensionUpperCase.Contains(".PNG");
        }

        public static MemoryStream TryCreateResizedFileStreamFromNonUIThread(Stream fileStream, int quality,
            int maxImageSize, out Size originalSize, out Size newSize, int rotation = 0)
        {
            MemoryStream memoryStream = null;
            Size originalImageSize = Size.Empty;
            Size newImageSize = Size.Empty;

            if (fileStream != null && maxImageSize < int.MaxValue)
            {
                using (var resizeEvent = new System.Threading.ManualResetEvent(false))
                {
                    int[] pixelData = null;

                    using (var metaDataHandler = new MetaDataHandler())
                    {
                        Action resizeImage =
                            () =>
                            {
                                try
                                {
                                    pixelData = GetDownsampledPixelData(fileStream, maxImageSize, metaDataHandler,
                                        out originalImageSize, out newImageSize, rotation);
                                }
                                finally
                                {
                                    resizeEvent.Set();
                                }
                            };

                        if (System.Windows.Deployment.Current.Dispatcher.CheckAccess())
                        {
                            resizeImage();
                        }
                        else
                        {
                            System.Windows.Deployment.Current.Dispatcher.BeginInvoke(resizeImage);
                        }

                        resizeEvent.WaitOne();

                        if (pixelData != null)
                        {
                            memoryStream = new MemoryStream();
                            var encoder = new JpegEncoder(quality);
                            encoder.Encode(pixelData, (int)newImageSize.Width, (int)newImageSize.Height,
                                memoryStream, metaDataHandler);
                            memoryStream.Seek(0, SeekOrigin.Begin);
                        }
                    }
                }
            }

            originalSize = originalImageSize;
            newSize = newImageSize;
            return memoryStream;
        }
    }
}
