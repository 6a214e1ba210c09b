/*
 * Loads images from disk or isolated storage into bitmaps, reads EXIF date and orientation tags,
 * and rotates, scales, measures and resizes bitmaps by rendering an Image element into a
 * WriteableBitmap with transforms. The path-based loaders open a stream, hand it to
 * BitmapImage.SetSource and close it, so the rest of the code works on decoded pixels and not on
 * files. GetExifRotationAngle yields the angles that GetBitmapImage and GetRotatedImage accept.
 * The bounding-box scanners read the packed ARGB Pixels array directly. OpenResizedImage and
 * OpenResizedBitmapSource pick a decode size through SizeUtils and return the IImage wrapper
 * WindowsImage.
 */
using ExifLib;
using ValnoRa.Base.Imaging.ImagingServices;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ValnoRa.Base.Imaging
{
    public static class ImagingUtils
    {
        /// <summary>
        /// Returns the factor that shrinks a pixelWidth by pixelHeight rectangle so that, once
        /// rotated by rotation degrees about its centre, it fits back into the original frame. It
        /// takes the half-diagonal r and the angles of two adjacent corners, adds the rotation, and
        /// projects them onto the axes to get the half-extents of the rotated bounding box. For
        /// 100x100 at 45 degrees: w=h=50, r=70.71, both half-extents become 70.71, so it returns
        /// 50/70.71, about 0.707. At 0 degrees it returns 1.
        /// </summary>
        public static double CalculateConstraintScale(double rotation, double pixelWidth, double pixelHeight)
        {
            // Convert angle to radians.
            double rotationInRadians = (Math.PI * rotation) / 180.0d;

            // Get half the width and height.
            double w = pixelWidth / 2.0d;
            double h = pixelHeight / 2.0d;

            double r = Math.Sqrt((w * w) + (h * h));
            double angleA = Math.Atan(h / w);
            // Dividing by -w gives the angle of the mirrored corner (-w, h). Atan(-1) is -45
            // degrees, so that corner's projections cover the other diagonal.
            double angleB = Math.Atan(h / -w);
            angleA += rotationInRadians;
            angleB += rotationInRadians;
            double newDimension = Math.Abs(r * Math.Cos(angleA));
            double newHeight = Math.Abs(r * Math.Sin(angleA));
            double newWidth2 = Math.Abs(r * Math.Cos(angleB));
            double newHeight2 = Math.Abs(r * Math.Sin(angleB));
            newDimension = Math.Max(newDimension, newWidth2);
            newHeight = Math.Max(newHeight, newHeight2);

            double newW = newDimension - w;
            double newH = newHeight - h;
            // The axis whose half-extent grew more, measured in absolute pixels, decides the ratio
            // that is returned.
            if (newW > newH)
            {
                return w / newDimension;
            }
            else
            {
                return h / newHeight;
            }
        }

        public static WriteableBitmap GenerateConstrainedBitmap(BitmapSource sourceImage, int pixelWidth, int pixelHeight, double rotation)
        {
            // The rotation is applied about the centre first and the scale about the same centre
            // second. This shrinks the rotated picture to the factor from SizeUtils so that it
            // stays inside the pixelWidth by pixelHeight output.
            double scale = SizeUtils.CalculateConstraintScale(rotation, pixelWidth, pixelHeight);
            TransformGroup transforms = new TransformGroup();
            RotateTransform rotate = new RotateTransform() { Angle = rotation, CenterX = pixelWidth / 2d, CenterY = pixelHeight / 2d };
            transforms.Children.Add(rotate);
            ScaleTransform scaleTransform = new ScaleTransform() { ScaleX = scale, ScaleY = scale, CenterX = pixelWidth / 2d, CenterY = pixelHeight / 2d };
            transforms.Children.Add(scaleTransform);

            // Stretch.Fill forces the source to the exact output size before the transforms run.
            // UpdateLayout lets the element measure itself before Render.
            Image image = new Image { Stretch = Stretch.Fill, Width = pixelWidth, Height = pixelHeight, Source = sourceImage };
            image.UpdateLayout();

            WriteableBitmap result = new WriteableBitmap(pixelWidth, pixelHeight);
            result.Render(image, transforms);
            result.Invalidate();
            return result;
        }

        /// <summary>
        /// Gets an image from the filesystem.
        /// </summary>
        /// <param name="path">The absolute path to the image.</param>
        /// <returns>A Bitmap image.</returns>
        public static BitmapImage GetBitmapImage(string path)
        {
            // The stream is disposed when the using block ends, so the bitmap must be fully
            // decoded by SetSource before that.
            using (FileStream fs = System.IO.File.OpenRead(path))
            {
                BitmapImage bmp = new BitmapImage();
                bmp.SetSource(fs);
                return bmp;
            }
        }

        public static BitmapSource GetBitmapImageFromIsolatedStorage(string path, int angle = 0)
        {
            // The modulo reduces angles of 360 or more, so 450 becomes 90. A negative angle keeps
            // its sign, so -90 stays -90, and it is still rotated because it is not 0.
            angle = angle % 360;
            BitmapSource result = new BitmapImage();
            using (Stream fs = IO.SafeIsolatedStorage.Current.Read(path))
            {
                // The rotation runs inside the using block while the isolated-storage stream is
                // still open.
                result.SetSource(fs);
                if (angle != 0)
                {
                    result = GetRotatedImage(result, angle);
                }

                return result;
            }
        }

        public static BitmapSource GetBitmapImage(string path, int angle)
        {
            angle = angle % 360;
            BitmapSource result = GetBitmapImage(path);
            if (angle != 0)
            {
                result = GetRotatedImage(result, angle);
            }

            return result;
        }

        /// <summary>
        /// Turns a bitmap by angle degrees. The Image element is a maxLength square, rotated about
        /// its centre and shifted so that the turned picture lands at the output origin. For a
        /// 400x300 source at 90: maxLength is 400, the output is 300x400, and the translate is
        /// X=-50, Y=0.
        /// </summary>
        public static BitmapSource GetRotatedImage(BitmapSource currentImage, int angle)
        {
            // get the current size
            int oldWidth = currentImage.PixelWidth;
            int oldHeight = currentImage.PixelHeight;

            // get the max size
            int maxLength = Math.Max(oldWidth, oldHeight);

            // get the new size
            int newWidth;
            // The output is created as (oldHeight, oldWidth), which swaps width and height for 90
            // and 270. For 180 the two values are swapped first, so the output keeps the source's
            // own width and height; for 400x300 that gives a 400x300 output and a translate of
            // X=0, Y=-50.
            if (angle == 180)
            {
                newWidth = oldWidth;
                oldWidth = oldHeight;
                oldHeight = newWidth;
            }

            // create image object
            Image image = new Image();

            // set image properties
            image.Width = maxLength;
            image.Height = maxLength;
            image.Source = currentImage;

            // create image object to return
            WriteableBitmap result = new WriteableBitmap(oldHeight, oldWidth);

            // create transformations
            TransformGroup group = new TransformGroup();
            RotateTransform rotate = new RotateTransform();
            rotate.Angle = angle;
            rotate.CenterX = maxLength / 2;
            rotate.CenterY = maxLength / 2;
            group.Children.Add(rotate);

            TranslateTransform translate = new TranslateTransform();
            // These values use integer division because every operand is an int, so an odd
            // difference is truncated.
            translate.X = -(maxLength - oldHeight) / 2;
            translate.Y = -(maxLength - oldWidth) / 2;
            group.Children.Add(translate);

            // render the bitmap to specified transformations
            result.Render(image, group);
            result.Invalidate();

            // return the bitmap
            return result;
        }

        /// <summary>
        /// If an image exist in the filesystem, it gets the image.
        /// </summary>
        /// <param name="path">The absolute path to the image.</param>
        /// <returns>A Bitmap image.</returns>
        public static BitmapImage GetBitmapImageOrNull(string path)
        {
            if (System.IO.File.Exists(path))
            {
                return ImagingUtils.GetBitmapImage(path);
            }
            return null;
        }

        public static BitmapImage GetBitmapImageWithOptions(string path, BitmapCreateOptions createOptions)
        {
            BitmapImage result = new BitmapImage();

            Stream baseStream = null;
            Stream sourceStream = null;

            baseStream = File.OpenRead(path);
            // The file stream is wrapped in IO.WrappingStream, and the bitmap decodes from that
            // wrapper.
            sourceStream = new IO.WrappingStream(baseStream);
            result.SetSource(sourceStream);
            // CreateOptions is assigned only after SetSource has already decoded the stream.
            result.CreateOptions = createOptions;

            if (baseStream != null)
            {
                // The wrapper is disposed before the base stream, and both references are then
                // cleared.
                sourceStream.Dispose();
                baseStream.Dispose();
                sourceStream = null;
                baseStream = null;
            }

            return result;
        }

        public static DateTime? GetExifDateTaken(string path)
        {
            try
            {
                using (FileStream fs = System.IO.File.OpenRead(path))
                {
                    using (ExifReader reader = new ExifReader(fs))
                    {
                        DateTime value;
                        // The value comes from the DateTimeDigitized tag. Null is returned when
                        // the tag is missing, or when opening or parsing throws, in which case the
                        // exception is logged.
                        if (reader.GetTagValue(ExifTags.DateTimeDigitized, out value))
                        {
                            return value;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.LogManager.GenericLogger.Error(ex);
            }

            return null;
        }

        public static int GetExifRotationAngle(string path)
        {
            try
            {
                using (FileStream fs = System.IO.File.OpenRead(path))
                {
                    using (ExifReader reader = new ExifReader(fs))
                    {
                        ushort value;
                        if (reader.GetTagValue(ExifTags.Orientation, out value))
                        {
                            // Only orientation codes 3, 6 and 8 map to rotations. Code 1, the
                            // mirrored codes and any other value all fall through to 0, as does a
                            // missing tag or an exception.
                            switch (value)
                            {
                                case 1: // Normal, no rotation.
                                    break;
                                case 3: // Upside down.
                                    return 180;
                                case 6: // 90 clockwise.
                                    return 90;
                                case 8: // 90 counter clockwise.
                                    return 270;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.LogManager.GenericLogger.Error(ex);
            }

            return 0;
        }

        public static Size GetImageSizeInPixelFromIsolatedStorage(string path)
        {
            BitmapSource bmp = new BitmapImage();

            using (var fs = Base.IO.SafeIsolatedStorage.Current.Read(path))
            {
                bmp.SetSource(fs);
            }

            return new Size(bmp.PixelWidth, bmp.PixelHeight);
        }


        /// <summary>
        /// Decodes the whole image just to read its size. It reads from the stream's current
        /// position and does not rewind it; width and height come back as doubles in a Size.
        /// </summary>
        public static Size GetImageSizeInPixel(Stream stream)
        {
            BitmapSource bmp = new BitmapImage();

            bmp.SetSource(stream);

            return new Size(bmp.PixelWidth, bmp.PixelHeight);
        }

        public static Size GetImageSizeInPixel(string file)
        {
            using (FileStream fs = System.IO.File.OpenRead(file))
            {
                return GetImageSizeInPixel(fs);
            }
        }

        public static Int32Rect GetSolidImagePositionInsideFrameFromIsolatedStorage(string path)
        {
            BitmapSource bmp = ImagingUtils.GetBitmapImageFromIsolatedStorage(path);
            return GetSolidImagePositionInsideFrame(bmp);
        }

        public static Int32Rect GetSolidImagePositionInsideFrame(string path)
        {
            BitmapImage bmp = new BitmapImage();

            using (FileStream fs = System.IO.File.OpenRead(path))
            {
                bmp.SetSource(fs);
            }

            return GetSolidImagePositionInsideFrame(bmp);
        }

        public static Int32Rect GetImagePositionInsideFrame(string path, int isNotTransparencyAlpha = 255)
        {
            BitmapImage bmp = new BitmapImage();

            using (FileStream fs = System.IO.File.OpenRead(path))
            {
                bmp.SetSource(fs);
            }

            return GetImagePositionInsideFrame(bmp, isNotTransparencyAlpha);
        }

        /// <summary>
        /// Finds the bounding box of the fully opaque pixels, those with alpha 0xFF. Each int in
        /// Pixels packs alpha in its top byte. The box starts inverted, with the minimum at width
        /// or height and the maximum at 0, and each qualifying pixel widens it.
        /// </summary>
        public static Int32Rect GetSolidImagePositionInsideFrame(BitmapSource bi)
        {
            WriteableBitmap wb = new WriteableBitmap(bi);

            int width = wb.PixelWidth;
            int height = wb.PixelHeight;
            int originalX = width;
            int originalY = height;
            int newX = 0;
            int newY = 0;

            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    int color = wb.Pixels[y * width + x];
                    Color c = Color.FromArgb(((byte)((color >> 24) & 0xff)), ((byte)((color >> 16) & 0xff)), ((byte)((color >> 8) & 0xff)), ((byte)((color) & 0xff)));
                    byte a = c.A;
                    if (a == 0xFF)
                    {
                        if (x < originalX)
                        {
                            originalX = x;
                        }

                        if (x > newX)
                        {
                            newX = x;
                        }

                        if (y < originalY)
                        {
                            originalY = y;
                        }

                        if (y > newY)
                        {
                            newY = y;
                        }
                    }
                }
            }

            // When no pixel qualifies, or when all qualifying pixels share one column or one row,
            // the minimum is not below the maximum and an empty Int32Rect comes back.
            if (originalX >= newX || originalY >= newY)
            {
                return new Int32Rect();
            }

            // The width and height are the difference between the extreme indices, so opaque
            // columns 10 through 20 give X=10 and Width=10.
            Int32Rect rangoRect = new Int32Rect(originalX, originalY, newX - originalX, newY - originalY);
            return rangoRect;
        }

        /// <summary>
        /// Works the same way as GetSolidImagePositionInsideFrame, but it keeps pixels whose alpha
        /// is below isNotTransparencyAlpha. With the default of 255, the box covers every pixel
        /// that is not fully opaque. Passing 0 matches no pixel and yields an empty rect.
        /// </summary>
        public static Int32Rect GetImagePositionInsideFrame(BitmapSource bi, int isNotTransparencyAlpha = 255)
        {
            WriteableBitmap wb = new WriteableBitmap(bi);

            int width = wb.PixelWidth;
            int height = wb.PixelHeight;
            int originalX = width;
            int originalY = height;
            int newX = 0;
            int newY = 0;

            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    int color = wb.Pixels[y * width + x];
                    Color c = Color.FromArgb(((byte)((color >> 24) & 0xff)), ((byte)((color >> 16) & 0xff)), ((byte)((color >> 8) & 0xff)), ((byte)((color) & 0xff)));
                    byte a = c.A;
                    if (a < isNotTransparencyAlpha)
                    {
                        if (x < originalX)
                        {
                            originalX = x;
                        }

                        if (x > newX)
                        {
                            newX = x;
                        }

                        if (y < originalY)
                        {
                            originalY = y;
                        }

                        if (y > newY)
                        {
                            newY = y;
                        }
                    }
                }
            }

            if (originalX >= newX || originalY >= newY)
            {
                return new Int32Rect();
            }

            Int32Rect rangoRect = new Int32Rect(originalX, originalY, newX - originalX, newY - originalY);
            return rangoRect;
        }

        public static IImage OpenImage(BitmapSource bitmapSource)
        {
            return new WindowsImage(bitmapSource);
        }

        public static IImage OpenImage(string path)
        {
            return new WindowsImage(path);
        }

        public static BitmapSource OpenResizedBitmapSource(string path, Size maxPixelSize, ImageDecodeResizeMode resizeMode = ImageDecodeResizeMode.Inner, double angle = 0)
        {
            // The BitmapSource is read out before the wrapper is disposed, and only the
            // BitmapSource is returned.
            IImage image = OpenResizedImage(path, maxPixelSize, resizeMode, angle);
            BitmapSource result = image.BitmapSource;
            image.Dispose();
            return result;
        }

        public static IImage OpenResizedImage(string path, Size maxPixelSize, ImageDecodeResizeMode resizeMode = ImageDecodeResizeMode.Inner, double angle = 0)
        {
            // The file is opened once here only to learn its pixel size, and it is opened again by
            // whichever loader is chosen below.
            Size size = ImagingUtils.GetImageSizeInPixel(path);


            Size bitmapDecodeSize = (resizeMode == ImageDecodeResizeMode.Inner) ? SizeUtils.GetInnerSize(size, maxPixelSize) : SizeUtils.GetOuterSize(size, maxPixelSize);


            IImage result;
            // The two-argument overload is used only when the decode size is smaller on both axes.
            // If either side would be equal or larger, the image is opened at full size.
            if (bitmapDecodeSize.Width < size.Width && bitmapDecodeSize.Height < size.Height)
            {
                result = ImagingUtils.OpenResizedImage(path, bitmapDecodeSize);
            }
            else
            {
                result = ImagingUtils.OpenImage(path);
            }

            // Only positive angles rotate the image; zero and negative angles leave it as loaded.
            if (angle > 0)
            {
                result.Rotate(angle);
            }

            return result;
        }

        public static IImage OpenResizedImage(string path, Size decodePixelSize)
        {
            BitmapImage resizedImage = new BitmapImage();

            using (FileStream fs = System.IO.File.OpenRead(path))
            {
                resizedImage.SetSource(fs);
            }

            // IgnoreImageCache is set after SetSource, once the stream has already been consumed
            // and closed.
            resizedImage.CreateOptions = BitmapCreateOptions.IgnoreImageCache;

            return new WindowsImage(resizedImage);
        }

        public static BitmapSource Resize(BitmapSource source, int size)
        {// http://stackoverflow.com/questions/43471/resize-a-wpf-image

            // nova_altura is used as the output width and nova_largura as the output height, which
            // keeps the aspect ratio. For an 800x600 source with size 200: nova_largura =
            // 600*200/800 = 150, the output is 200x150, and both scale factors are 0.25.
            double nova_altura = size;
            double nova_largura = source.PixelHeight * (nova_altura / source.PixelWidth);

            Image image = new Image();
            image.Source = source;

            Image img = image;
            WriteableBitmap result = new WriteableBitmap((int)nova_altura, (int)nova_largura);

            ScaleTransform myScaleTransform = new ScaleTransform();
            myScaleTransform.ScaleX = nova_altura / source.PixelWidth;
            myScaleTransform.ScaleY = nova_largura / source.PixelHeight;

            result.Render(img, myScaleTransform);
            result.Invalidate();

            return result;
        }

        public static BitmapSource Resize(Stream stream, int size)
        {
            // The stream is rewound so it can be decoded even after earlier reads, which means it
            // must be seekable.
            stream.Position = 0;
            BitmapImage bmp = new BitmapImage();
            bmp.SetSource(stream);

            int width = bmp.PixelWidth;
            int height = bmp.PixelHeight;
            // When both sides already fit within size, the decoded BitmapImage itself is returned
            // and no copy is made.
            if ((height <= size) && (width <= size))
            {
                // Não foi necessário redimensionar a imagem.
                return bmp;
            }
            else
            {
                double factor;
                // The longer side becomes size and the other side is scaled and rounded by adding
                // 0.5 before truncating. For 1000x601 with size 500, the factor is 0.601, so
                // height is (300.5+0.5) = 301.
                if (width > height)
                {
                    factor = (double)height / (double)width;
                    width = size;
                    height = (int)(((double)size * factor) + 0.5d);
                }
                else
                {
                    factor = (double)width / (double)height;
                    height = size;
                    width = (int)(((double)size * factor) + 0.5d);
                }

                // The scaling comes from the Image element's Width and Height, so Render gets a
                // null transform.
                Image img = new Image { Source = bmp, Width = width, Height = height };
                WriteableBitmap result = new WriteableBitmap(width, height);

                result.Render(img, null);
                result.Invalidate();

                return result;
            }
        }

        public static Stream Resize(Stream fileStream, int size, int quality)
        {
            Size decodedSize = Size.Empty;
            Size encodedSize = Size.Empty;
            Stream temp = ImageResizer.TryCreateResizedFileStreamFromNonUIThread(fileStream, quality, size, out decodedSize, out encodedSize, 0);

            // The resized stream is kept only if it exists and is shorter than the input. In that
            // case the input stream is disposed, so a caller must use the returned stream and not
            // the one passed in.
            if (temp != null && temp.Length < fileStream.Length)
            {
                fileStream.Dispose();
                fileStream = temp;
            }
            return fileStream;
        }
    }
}
