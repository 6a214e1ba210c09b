/*
 * Static image helpers in four groups: reading raw 32-bit pixel buffers through System.Drawing to
 * find alpha-based bounding boxes or mark coloured points; loading WPF bitmaps fully into memory
 * so the source file is released; re-encoding JPEGs through a WPF colour conversion between ICC
 * profiles; and reading EXIF tags with ExifLib. Opening, resizing, sizing, thumbnails and profile
 * application go to whatever IImagingService ServiceManager returns, fetched again on each call,
 * and ImageMagick work runs as an external process. The pixel scanners share one pattern: lock the
 * bitmap in its own format, copy Stride × Height bytes, take Stride / Width as bytes per pixel and
 * read byte 3 of each pixel as alpha. The only shared state is the path-keyed BitmapImage cache,
 * which entries are added to but never removed from.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using ValnoRa.Base.Utils;
using System.Windows;
using ExifLib;
using System.Text;
using ValnoRa.Base.Logging;
using ValnoRa.Base.IO;
using ValnoRa.Base.Imaging.ImagingServices;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace ValnoRa.Base.Imaging
{
    public static class ImagingUtils
    {
        /// <summary>
        /// Plain holder filled by GetExifInformation; any tag the file lacks keeps its default
        /// here, so a missing date stays null and a missing orientation or colour space stays 0.
        /// </summary>
        public class ExifInformation {
            public DateTime? DateTaken = null;
            public int Angle = 0;
            public int ColorSpace = 0;
        }

        /// <summary>
        /// Passes all arguments unchanged to the registered IImagingService; what happens to the
        /// file at path is decided by that service.
        /// </summary>
        public static void ApplyColorProfile(string path, Uri sourceColorContextUri, Uri uri, int jpegQuality)
        {
            var service = ServiceManager.GetService<IImagingService>();
            service.ApplyColorProfile(path, sourceColorContextUri, uri, jpegQuality);
        }

        /// <summary>
        /// Gives the factor that shrinks a pixelWidth × pixelHeight rectangle, turned by rotation
        /// degrees about its centre, so that its bounding box fits back inside the unrotated
        /// rectangle on the axis that grows more.
        /// </summary>
        public static double CalculateConstraintScale(double rotation, double pixelWidth, double pixelHeight)
        {
            // Math.Cos and Math.Sin take radians, so the degree value is converted first; for
            // example 90 becomes π/2.
            var radians = Math.PI * rotation / 180;
            double halfPixelWidth = pixelWidth / 2;
            double halfPixelHeight = pixelHeight / 2;
            // Distance from the centre to any corner; for a 200 × 100 image the halves are 100 and
            // 50, giving about 111.8.
            double hypotenuse = Math.Sqrt(halfPixelWidth * halfPixelWidth + halfPixelHeight * halfPixelHeight);
            // The two angles point from the centre to two corners that are mirror images across
            // the vertical axis; with 200 × 100 they are about +0.4636 and −0.4636 radians before
            // rotation is added.
            double angle1 = Math.Atan(halfPixelHeight / halfPixelWidth);
            double angle2 = Math.Atan(halfPixelHeight / -halfPixelWidth);
            angle1 += radians;
            angle2 += radians;
            // Absolute cosine and sine of each rotated corner give its horizontal and vertical
            // half-extent; the larger of the two corners on each axis is the half-size of the
            // rotated bounding box.
            double x1 = Math.Abs(hypotenuse * Math.Cos(angle1));
            double y1 = Math.Abs(hypotenuse * Math.Sin(angle1));
            double x2 = Math.Abs(hypotenuse * Math.Cos(angle2));
            double y2 = Math.Abs(hypotenuse * Math.Sin(angle2));
            double maxWidth = Math.Max(x1, x2);
            double maxHeight = Math.Max(y1, y2);
            // check x2
            double x2Diff = maxWidth - halfPixelWidth;
            // Growth of each half-extent caused by the rotation; at 90° on 200 × 100, maxWidth is
            // 50 and maxHeight is 100, so the width diff is −50 and the height diff is +50.
            double y2Diff = maxHeight - halfPixelHeight;
            // Scales by whichever axis overflows more: with the 90° example the height wins and
            // the result is 50 / 100 = 0.5.
            if (x2Diff > y2Diff) {
                // attenzione la scala è come se fosse 50% più piccola per via della conversione
                return halfPixelWidth / maxWidth;
            }
            else
            {
                // Also taken when both diffs are equal, as at rotation 0, where maxHeight equals
                // halfPixelHeight and the factor comes out as 1.
                return halfPixelHeight / maxHeight;
            }
        }

        /// <summary>
        /// Reads the first four bytes as two little-endian 16-bit values, so the bytes FF D8 come
        /// back as 0xD8FF; a file shorter than four bytes makes ReadUInt16 throw
        /// EndOfStreamException.
        /// </summary>
        public static bool ContainsJpegHeader(this string path)
        {
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                var header = reader.ReadUInt16();
                var footer = reader.ReadUInt16();
                // The mask keeps the third byte and the top three bits of the fourth: bytes FF E1
                // read as 0xE1FF, and 0xE1FF & 0xE0FF is 0xE0FF, so it matches, while a fourth
                // byte below 0xE0 does not.
                return header == 0xD8FF && (footer & 0xE0FF) == 0xE0FF;
            }
        }

        /// <summary>
        /// Apply sRGB profile if the image is not tagged as sRGB, otherwise does nothing
        /// </summary>
        /// <param name="originalFile"></param>
        public static void ConvertToRGB(this FileInfoEx originalFile)
        {
            // Any exception, including a missing profile file or a failed re-encode, is logged and
            // swallowed, so callers cannot tell whether the file was converted.
            try
            {
                Uri fromUri = null;

                // Decided only by the EXIF ColorSpace tag; a file with no EXIF block counts as not
                // sRGB and is converted.
                bool isSrgb = sRGB(originalFile.FullName);
                if (!isSrgb)
                {
                    // Takes the sRGB.icc file path that ResourceProviderUtils.GetFile returns for
                    // the ColorProfiles folder; that profile is used both as the fallback source
                    // and as the destination.
                    var toFileInfo = new FileInfoEx(ResourceProviderUtils.GetFile(string.Format("ColorProfiles/{0}", "sRGB.icc")));
                    fromUri = new Uri(toFileInfo.FullName);
                }

                // fromUri stays null when the file is already sRGB, so nothing is rewritten in
                // that case.
                if (fromUri != default(Uri))
                {
                    // Input, output and source-profile path are all the original file, so the
                    // image is overwritten in place; its own embedded profile is tried first as
                    // the source and sRGB is used only when none is found, with sRGB always as the
                    // destination.
                    ImagingUtils.DoApplyColorProfileJpeg(originalFile.FullName, originalFile.FullName, originalFile.FullName, fromUri, fromUri);
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(typeof(ImagingUtils), LoggerInformation.InformationsAndErrors).Error("Eccezione in ConvertToRGB", ex);
            }
        }

        /// <summary>
        /// Finds every pixel whose RGB exactly matches alphaColor and writes a transparent PNG at
        /// dest with a black square outline around each match.
        /// </summary>
        public static void CreateMaskFile(string path, string dest, Color alphaColor, int safeMargin)
        {
            var startPoints = new List<System.Drawing.Point>();
            using (var imageBitmap = (System.Drawing.Bitmap)System.Drawing.Image.FromFile(path))
            {
                var width = imageBitmap.Width;
                var height = imageBitmap.Height;
                // Locking in the bitmap's own pixel format means no conversion happens, so the
                // byte layout read below is whatever the file decoded to.
                var bitmapData = imageBitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, imageBitmap.PixelFormat);

                var ptrFirstPixel = bitmapData.Scan0;
                // Integer division gives bytes per pixel, for example a stride of 400 over a width
                // of 100 gives 4; the four reads per pixel below use offsets 0 to 3.
                var bits = bitmapData.Stride / bitmapData.Width;
                var bytes = bitmapData.Stride * bitmapData.Height;
                var pixels = new byte[bytes];
                // Copying the whole locked buffer into a managed array lets the loops index plain
                // bytes instead of reading through the unmanaged pointer.
                System.Runtime.InteropServices.Marshal.Copy(ptrFirstPixel, pixels, 0, bytes);

                for (var x = 0; x < width; x++)
                {
                    for (var y = 0; y < height; y++)
                    {
                        // Row offset plus column offset: with stride 400 and 4 bytes per pixel,
                        // pixel (3, 2) starts at 2 × 400 + 3 × 4 = 812, read in blue, green, red,
                        // alpha order.
                        var index = y * bitmapData.Stride + x * bits;
                        var blue = pixels[index + 0];
                        var green = pixels[index + 1];
                        var red = pixels[index + 2];
                        var alpha = pixels[index + 3];

                        // Alpha takes no part in the match, so a fully transparent pixel with the
                        // key's RGB is still recorded.
                        if (red == alphaColor.R && green == alphaColor.G && blue == alphaColor.B)
                        {
                            startPoints.Add(new System.Drawing.Point(x, y));
                        }
                    }
                }

                // The pixel data has already been copied, so the source can be unlocked before the
                // mask is drawn.
                imageBitmap.UnlockBits(bitmapData);

                // build another img with squares for reference points
                using (var bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb)) {
                    using (var g = Graphics.FromImage(bmp)){
                        g.Clear(Color.Transparent);

                        int x, y;
                        foreach (var startPoint in startPoints) {
                            // Centres each square on its point: with safeMargin 10, point (50, 40)
                            // gives a 10 × 10 square from (45, 35); an odd margin such as 7 halves
                            // to 3 by integer division, giving (47, 37).
                            x = startPoint.X - safeMargin / 2;
                            y = startPoint.Y - safeMargin / 2;
                            g.DrawRectangle(Pens.Black, new Rectangle(x, y, safeMargin, safeMargin));
                        }
                    }
                    // PNG keeps the transparent background that a JPEG could not.
                    bmp.Save(dest, ImageFormat.Png);
                }
            }
        }

        /// <summary>
        /// Re-encodes pathIn as a JPEG at pathOut after converting its pixels from a source ICC
        /// profile to the profile at uri; pathIn and pathOut may be the same file.
        /// </summary>
        public static void DoApplyColorProfileJpeg(string pathIn, string pathOut, string sourceColorProfilePathIn, Uri defaultSourceColorContextUri, Uri uri)
        {
            // create a new jpeg file with a color profile
            BitmapFrame input;
            // OnLoad decodes every pixel before the stream closes, which is what lets the same
            // path be deleted and rewritten at the end of this method.
            using (var sourceStream = File.OpenRead(pathIn))
            {
                // open input file in destination format with no chromatic conversion
                input = BitmapFrame.Create(sourceStream, BitmapCreateOptions.IgnoreColorProfile, BitmapCacheOption.OnLoad);
            }

            // convert file with a bitness of at least 24 to be converted
            if (input.Format.BitsPerPixel < 24)
            {
                // Images under 24 bits per pixel, such as 8-bit grey or indexed ones, are first
                // converted to 32-bit premultiplied BGRA so the colour conversion has full-colour
                // data to work on.
                input = BitmapFrame.Create(new FormatConvertedBitmap(input, System.Windows.Media.PixelFormats.Pbgra32, null, 0));
            }

            var convertedInput = new ColorConvertedBitmap();
            convertedInput.BeginInit();
            convertedInput.Source = input;
            // Source profile order: the image's own first colour context only when no profile path
            // was given, then the first colour context found in the file at
            // sourceColorProfilePathIn, then defaultSourceColorContextUri.
            if (sourceColorProfilePathIn == null && input.ColorContexts != null && input.ColorContexts.Count > 0)
            {
                convertedInput.SourceColorContext = input.ColorContexts[0];
            }
            if (convertedInput.SourceColorContext == null && sourceColorProfilePathIn != null)
            {
                // load sourceColorProfile if not wrapped in image
                using (var stream = File.OpenRead(sourceColorProfilePathIn))
                {
                    // open input file in destination format
                    var jpeg = BitmapFrame.Create(stream, BitmapCreateOptions.IgnoreColorProfile, BitmapCacheOption.OnLoad);
                    // A profile file without colour contexts leaves the source unset, so the
                    // default below still applies.
                    if (jpeg.ColorContexts != null && jpeg.ColorContexts.Count > 0) convertedInput.SourceColorContext = jpeg.ColorContexts[0];
                }
            }
            // Guarantees a source context before EndInit, since the conversion needs both a source
            // and a destination profile.
            if (convertedInput.SourceColorContext == null)
            {
                // load sRGB if there's no other source available
                convertedInput.SourceColorContext = new System.Windows.Media.ColorContext(defaultSourceColorContextUri);
            }
            // The destination profile is always the one at uri, whatever source was chosen.
            convertedInput.DestinationColorContext = new System.Windows.Media.ColorContext(uri);
            // The output keeps the input's pixel format, which after the step above is at least 24
            // bits per pixel.
            convertedInput.DestinationFormat = input.Format;
            convertedInput.EndInit();

            // Encoded at the highest JPEG quality to limit further loss on top of the original
            // compression.
            var jpegEncoder = new JpegBitmapEncoder { QualityLevel = 100 };
            jpegEncoder.Frames.Add(BitmapFrame.Create(convertedInput));
            // File.OpenWrite does not truncate an existing file, so without this delete a shorter
            // new JPEG would leave old bytes at the end of pathOut.
            if (File.Exists(pathOut)) {
                File.Delete(pathOut);
            }
            using (var destStream = File.OpenWrite(pathOut))
                jpegEncoder.Save(destStream);
        }

        /// <summary>
        /// Forza un'immagine ad essere in orizzontale o verticale; se l'immagine è già conforme allora rimane invariata
        /// Inoltre applica i dpi indicati se maggiori di 0
        /// </summary>
        /// <param name="path"></param>
        /// <param name="horizontal"></param>
        public static void ForceOrientationAndDpi(string path, bool horizontal, int dpi = 0)
        {
            // Makes the image at path landscape when horizontal is true and portrait otherwise,
            // rotating it 90° when needed and rewriting the file in place together with an
            // optional DPI.
            var currentSize = GetImageSizeInPixel(path);
            // Only the shape of these 3 × 2 and 2 × 3 sizes matters; they serve as orientation
            // templates for SizeUtils.HaveSameOrientations.
            var requiredSize = horizontal ? new System.Windows.Size(3, 2) : new System.Windows.Size(2, 3);
            using (var image = OpenImage(path))
            {
                // The file's current pixel size, read before opening, decides whether a quarter
                // turn is needed; an image already in the wanted orientation is only re-saved.
                if (!SizeUtils.HaveSameOrientations(currentSize, requiredSize))
                {
                    image.Rotate(90);
                }
                if (dpi > 0)
                {
                    // Sets the same horizontal and vertical resolution; a dpi of 0 or below leaves
                    // the resolution alone.
                    image.SetResolution(dpi, dpi);
                }
                // salvo
                image.Save(path, ImageFileFormat.Original, 100);
            }
        }

        /// <summary>
        /// Builds a frozen BitmapImage whose pixels are fully decoded in memory, so the file is
        /// released as soon as this method returns.
        /// </summary>
        public static BitmapImage GetBitmapImage(this string path, bool useCache = true)
        {
            useCache = false;

            var source = new BitmapImage();
            Stream fileStream = null;
            Stream wrappingStream = null;
            source.BeginInit();
            if (useCache == true)
            {
                source.UriSource = new Uri(path);
            }
            else
            {
                try
                {
                    // FileShare.ReadWrite lets the file be opened while another process or stream
                    // is still writing to it.
                    fileStream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    wrappingStream = new WrappingStream(fileStream);
                    source.StreamSource = wrappingStream;
                }
                catch (Exception ex)
                {
                    LogManager.GenericLogger.Error("GetBitmapImage", ex);
                    // If the file cannot be opened this way, the path itself is given to WPF as a
                    // URI, so a different loading route is tried before failing.
                    source.UriSource = new Uri(path);
                }
            }
            source.CreateOptions = BitmapCreateOptions.None;
            // OnLoad makes EndInit decode the whole image immediately, which is why the streams
            // below can be disposed right after.
            source.CacheOption = BitmapCacheOption.OnLoad;
            source.EndInit();
            // A frozen bitmap can be used from threads other than the one that created it.
            if (source.CanFreeze) source.Freeze();
            if (fileStream != null)
            {
                // The wrapping stream is disposed before the file stream it was built on.
                wrappingStream.Dispose();
                fileStream.Dispose();
                // must be null if not wrappingStream?.Dispose() (different from Stream.Dispose, do not)
                wrappingStream = null;
                fileStream = null;
            }
            return source;
        }

        /// <summary>
        /// Cache for GetBitmapImageAndCache, keyed by the exact path string with ordinal
        /// comparison, so two spellings of the same file make two entries.
        /// </summary>
        private static class BitmapImageCache
        {
            // Kept out of ImagingUtils' own fields, so the class loads where WPF is missing.
            public static readonly Dictionary<string, BitmapImage> Items = new Dictionary<string, BitmapImage>();
        }

        /// <summary>
        /// The image turned clockwise by angle degrees, a multiple of 90.
        /// </summary>
        public static BitmapSource GetBitmapImage(string path, int angle)
        {
            // Calls the string extension overload with useCache left at its default.
            BitmapSource result = GetBitmapImage(path);
            // Reduces full turns, so 450 becomes 90 and 360 becomes 0; a negative angle stays
            // negative, for example −90, and turns the other way.
            angle = angle % 360;
            return angle == 0 ? result : new TransformedBitmap(result, new System.Windows.Media.RotateTransform(angle));
        }

        /// <summary>
        /// Versione di GetBitmapImage ma si ricorda delle immagini precedentemente caricate. Usare se non si caricano immagini nella directory ma sempre in resource
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static BitmapImage GetBitmapImageAndCache(string path)
        {
            BitmapImage image;
            // The first call for a path decodes and stores the image; later calls return the same
            // frozen instance without reading the file again.
            if (!BitmapImageCache.Items.TryGetValue(path, out image))
            {
                image = GetBitmapImage(path);
                BitmapImageCache.Items[path] = image;
            }
            return image;
        }

        public static BitmapImage GetBitmapImageOrNull(this string path, bool useCache = true)
        {
            // Returns null instead of throwing when the file is missing; a file that exists but
            // cannot be decoded still throws from GetBitmapImage.
            if (File.Exists(path))
            {
                return GetBitmapImage(path, useCache);
            }
            return null;
        }

        /// <summary>
        /// Same loading pattern as GetBitmapImage but with the caller's create options and no
        /// fallback, so any error opening or decoding the file reaches the caller.
        /// </summary>
        public static BitmapImage GetBitmapImageWithOptions(string path, BitmapCreateOptions createOptions)
        {
            var source = new BitmapImage();
            Stream fileStream = null;
            Stream wrappingStream = null;
            source.BeginInit();
            // File.OpenRead shares the file for reading only, so a file currently open for writing
            // elsewhere fails to open here.
            fileStream = File.OpenRead(path);
            wrappingStream = new WrappingStream(fileStream);
            source.StreamSource = wrappingStream;
            source.CreateOptions = createOptions;
            source.CacheOption = BitmapCacheOption.OnLoad;
            source.EndInit();
            if (source.CanFreeze) source.Freeze();
            if (fileStream != null)
            {
                wrappingStream.Dispose();
                fileStream.Dispose();
                // must be null if not wrappingStream?.Dispose() (different from Stream.Dispose, do not)
                wrappingStream = null;
                fileStream = null;
            }
            return source;
        }

        /// <summary>
        /// Returns whatever embedded thumbnail the registered IImagingService finds for the file.
        /// </summary>
        public static IImage GetEmbeddedThumbnail(this string path)
        {
            var service = ServiceManager.GetService<IImagingService>();
            return service.GetEmbeddedThumbnail(path);
        }

        /// <summary>
        /// Reads the EXIF DateTimeDigitized tag; a missing file, a file without EXIF data or a
        /// missing tag all give null.
        /// </summary>
        public static DateTime? GetExifDateTaken(string path)
        { 
            try 
            {
                using (var fs = File.OpenRead(path)) 
                {
                    using (var reader = new ExifReader(fs)) 
                    {
                        DateTime dt;
                        // The tag is read as a DateTime only when ExifLib reports it present.
                        if (reader.GetTagValue(ExifTags.DateTimeDigitized, out dt)) 
                        {
                            return dt;
                        }
                    }
                }
            } 
            catch (Exception ex) 
            {
            }
            // Reached when the tag is absent or any exception was swallowed above.
            return null;
        }

        /// <summary>
        /// Reads date, rotation and colour space in one pass over the EXIF block; the whole result
        /// is null when the file cannot be read.
        /// </summary>
        public static ExifInformation GetExifInformation(this string path)
        {
            try
            {
                var result = new ExifInformation();
                using (var fs = File.OpenRead(path))
                {
                    using (var reader = new ExifReader(fs))
                    {
                        DateTime dt;
                        if (reader.GetTagValue((ushort)ExifLib.ExifTags.DateTimeDigitized, out dt))
                        {
                            result.DateTaken = dt;
                        }

                        ushort or;
                        // Only orientation values 3, 6 and 8 set a clockwise angle of 180, 90 and
                        // 270; any other value, including the mirrored ones, leaves Angle at 0.
                        if (reader.GetTagValue((ushort)ExifLib.ExifTags.Orientation, out or))
                        {
                            if (or == 3)
                            {
                                result.Angle = 180;
                            } 
                            else if (or == 6)
                            {
                                result.Angle = 90;
                            }
                            else if (or == 8)
                            {
                                result.Angle = 270;
                            }
                        }

                        ushort cs;
                        if (reader.GetTagValue((ushort)ExifLib.ExifTags.ColorSpace, out cs))
                        {
                            // Stores the raw ColorSpace number without interpreting it; sRGB below
                            // compares the same tag against 1.
                            result.ColorSpace = (int)cs;
                        }
                    }
                }
                return result;
            } 
            catch {
            }
            // Returns null for the class type, so callers must check for null before reading
            // fields.
            return default(ExifInformation);
        }

        /// <summary>
        /// Same orientation-to-angle mapping as GetExifInformation, returned on its own; the date
        /// and colour-space tags are not read.
        /// </summary>
        public static int GetExifRotationAngle(string path)
        {
            try
            {
                using (var fs = File.OpenRead(path))
                {
                    using (var reader = new ExifReader(fs))
                    {
                        ushort or;
                        if (reader.GetTagValue((ushort)ExifLib.ExifTags.Orientation, out or))
                        {
                            // Values not listed, and value 7 through its break, leave the switch
                            // without returning and end at the 0 below.
                            switch (or)
                            {
                                //
                                // 0x0001
                                // The 0th row is at the visual top of the image, and the 0th column is the visual left-hand side.
                                //
                                //fliphorizontal normal
                                case 7: break;

                                //
                                // 0x0003
                                // The 0th row is at the visual bottom of the image, and the 0th column is the visual right-hand side.
                                //
                                //Rotate 180    upsidedown
                                case 3: return 180;


                                //
                                // 0x0006
                                // The 0th row is the visual right-hand side of the image, and the 0th column is the visual top.
                                //
                                //rotatecw 90
                                case 6: return 90;
                                //
                                // 0x0008
                                //The 0th row is the visual left-hand side of the image, and the 0th column is the visual bottom.
                                //
                                //rotateccw   270   
                                case 8: return 270;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // 0 covers an unrotated image, an unlisted orientation, a missing tag and any read
            // failure alike.
            return default(int);
        }

        /// <summary>
        /// Guesses the file type from its leading bytes, returning one of four extensions or null.
        /// </summary>
        public static string GetFileExtensionByContent(string path)
        {
            var headerSigns = new Dictionary<string, string>();
            headerSigns.Add("FFD8", ".jpg");
            headerSigns.Add("424D", ".bmp");
            headerSigns.Add("474946", ".gif");
            headerSigns.Add("89504E470D0A1A0A", ".png");

            using (var stream = File.OpenRead(path))
            {
                stream.Seek(0, SeekOrigin.Begin);
                var builder = new StringBuilder();
                // The longest signature has 16 hex digits, so at most 8 bytes are read.
                var maxLength = headerSigns.Max(x => x.Key.Length / 2);

                for (var i = 0; i < maxLength; i++)
                {
                    var currentByte = stream.ReadByte();
                    // Each byte becomes two uppercase hex digits, matching the case of the keys;
                    // for example 0xD8 becomes "D8".
                    var hex = currentByte.ToString("X2");
                    builder.Append(hex);
                    var builtHex = builder.ToString();

                    // After each byte the accumulated string is compared whole against the keys,
                    // so "FFD8" matches after two bytes while a PNG needs all eight.
                    var isAValidSign = headerSigns.Keys.Any(x => x == builtHex);
                    if (isAValidSign)
                    {
                        return headerSigns[builder.ToString()];
                    }
                }
                // Null when none of the first 8 bytes forms a known signature, including files
                // shorter than that.
                return null;
            }
        }

        /// <summary>
        /// Opened an image and calculate the visible image (skip the margin of PrinterGraphics)
        /// </summary>
        /// <param name="path"></param>
        /// <param name="innerRect"></param>
        /// <returns></returns>
        public static Int32Rect GetImagePositionInsideEasyPrintGraphics(string path, Rect innerRect)
        {
            // Finds the bounding box of pixels with alpha below 127, searching only inside
            // innerRect and returning its position in whole-image coordinates.
            using (var imageBitmap = (System.Drawing.Bitmap)System.Drawing.Image.FromFile(path))
            {
                //Reference Point Values
                var minX = int.MaxValue;
                var minY = int.MaxValue;
                var maxX = int.MinValue;
                var maxY = int.MinValue;

                //lock your image
                var bitmapData = imageBitmap.LockBits(new Rectangle(0, 0, imageBitmap.Width, imageBitmap.Height), ImageLockMode.ReadOnly, imageBitmap.PixelFormat);

                //Format Pixel Array
                var Iptr = bitmapData.Scan0;
                // Bytes per pixel from stride and width; byte 3 of each pixel is read as alpha
                // below.
                var iStep = bitmapData.Stride / bitmapData.Width;
                var iBytes = bitmapData.Stride * bitmapData.Height;
                byte[] rgbValuesA = new byte[(iBytes)];

                //Copy Pixel Data To An Array
                Marshal.Copy(Iptr, rgbValuesA, 0, iBytes);

                //Get The Given Pixel from Inside the Region 
                for (var xReg = (int)innerRect.X; xReg < innerRect.X + innerRect.Width; xReg++)
                {
                    // Loop starts are truncated to int while the ends are compared in double, so
                    // innerRect X = 2.5 with width 3 visits columns 2 to 5.
                    for (var yReg = (int)innerRect.Y; yReg < innerRect.Y + innerRect.Height; yReg++)
                    {
                        //Consider Bit-Stride
                        var cIndex = yReg * bitmapData.Stride + xReg * iStep;
                        // Pixels below half opacity are the ones whose coordinates extend the box.
                        var alpha = rgbValuesA[cIndex + 3]; 
                        //If The Pixel Is Striked Color, Save Points
                        if (alpha < 127)
                        {
                            if (xReg < minX) minX = xReg;
                            if (xReg > maxX) maxX = xReg;
                            if (yReg < minY) minY = yReg;
                            if (yReg > maxY)
                            {
                                maxY = yReg;
                            }
                        }
                    }
                }

                //Unlock Your Previous Image
                imageBitmap.UnlockBits(bitmapData);
            
                //If None Of The Pixels Is Near-Striked-Color, Exit
                if (minX >= maxX || minY >= maxY) return new Int32Rect();

                // Width and height are maxima minus minima: hits in columns 10 to 20 give X = 10
                // and Width = 10; a box only one pixel wide or tall is returned as an empty rect
                // by the check above.
                return new Int32Rect() { X = minX, Y = minY, Width = maxX - minX, Height = maxY - minY };
            }
        }

        /// <summary>
        /// Get the Rect containing all pixels with an alpha lower than isNotTransparencyAlpha
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static Int32Rect GetImagePositionInsideFrame(string path, int isNotTransparencyAlpha = 255)
        {
            // Finds the bounding box over the whole image of pixels whose alpha is below
            // isNotTransparencyAlpha; the default 255 counts every pixel that is not fully opaque.
            using (var imageBitmap = (System.Drawing.Bitmap)System.Drawing.Image.FromFile(path))
            {
                var width = imageBitmap.Width;
                var height = imageBitmap.Height;

                //Reference Point Values
                var minX = width;
                var minY = height;
                var maxX = 0;
                var maxY = 0;

                //lock your image
                var bitmapData = imageBitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, imageBitmap.PixelFormat);

                //Format Pixel Array
                var Iptr = bitmapData.Scan0;
                var iStep = bitmapData.Stride / bitmapData.Width;
                var iBytes = bitmapData.Stride * bitmapData.Height;
                byte[] rgbValuesA = new byte[(iBytes)];

                //Copy Pixel Data To An Array
                Marshal.Copy(Iptr, rgbValuesA, 0, iBytes);

                //Get Near-Pixel Found From Access-Caution
                for (var x = 0; x < width; x++)
                {
                    for (var y = 0; y < height; y++)
                    {
                        //Consider Bit-Stride
                        var cIndex = y * bitmapData.Stride + x * iStep; 
                        // Minimums start at the image size and maximums at 0, so any qualifying
                        // pixel moves them inward.
                        var alpha = rgbValuesA[cIndex + 3]; 
                        //If The Pixel Is Striked Color, Save Points
                        if (alpha < isNotTransparencyAlpha)
                        {
                            if (x < minX) minX = x;
                            if (x > maxX) maxX = x;
                            if (y < minY) minY = y;
                            if (y > maxY) maxY = y;
                        }
                    }
                }

                imageBitmap.UnlockBits(bitmapData);

                //If None Of The Pixels Is Near-Striked-Color, Exit
                if (minX >= maxX || minY >= maxY) return new Int32Rect();

                // Width is max minus min, so hits at x = 5 and x = 9 give Width 4; no hits, or
                // hits in a single row or column, give an empty rect.
                return new Int32Rect() { X = minX, Y = minY, Width = maxX - minX, Height = maxY - minY };
            }
        }

        /// <summary>
        /// A copy of the bitmap where each pixel of a colour among the keys (compared by ARGB value)
        /// takes that key's value and every other pixel takes otherColor.
        /// </summary>
        public static Bitmap ReplaceColors(Bitmap bitmap, Dictionary<Color, Color> colors, Color otherColor)
        {
            // Keys are matched by ToArgb because Color equality also compares names, so Color.Red
            // would not equal Color.FromArgb(255, 255, 0, 0); two keys with the same ARGB make
            // ToDictionary throw ArgumentException.
            var byArgb = colors.ToDictionary(x => x.Key.ToArgb(), x => x.Value);
            return ReplacePixels(bitmap, pixel =>
            {
                Color value;
                return byArgb.TryGetValue(pixel.ToArgb(), out value) ? value : otherColor;
            });
        }

        /// <summary>
        /// A copy of the bitmap where each pixel takes the first key colour whose test it passes,
        /// and otherColor when it passes none.
        /// </summary>
        public static Bitmap ReplaceColorsByFunctions(Bitmap bitmap, Dictionary<Color, Func<Color, bool>> tests, Color otherColor)
        {
            return ReplacePixels(bitmap, pixel =>
            {
                // Tests run in the dictionary's enumeration order and the first passing one wins.
                var match = tests.FirstOrDefault(x => x.Value(pixel));
                // A failed search gives a default pair whose Value is null, which is how "no test
                // passed" is told apart from a match.
                return match.Value != null ? match.Key : otherColor;
            });
        }

        private static Bitmap ReplacePixels(Bitmap bitmap, Func<Color, Color> replace)
        {
            // The result is a new 32-bit ARGB bitmap of the same size; the source is only read,
            // and the caller owns the returned bitmap.
            var result = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format32bppArgb);
            for (var x = 0; x < bitmap.Width; x++)
            {
                for (var y = 0; y < bitmap.Height; y++)
                {
                    // GetPixel and SetPixel are called once per pixel, so the cost grows with
                    // width × height.
                    result.SetPixel(x, y, replace(bitmap.GetPixel(x, y)));
                }
            }
            return result;
        }

        /// <summary>
        /// The pixel size comes from the registered IImagingService.
        /// </summary>
        public static System.Windows.Size GetImageSizeInPixel(this string path)
        {
            var service = ServiceManager.GetService<IImagingService>();
            return service.GetImagePixelSize(path);
        }

        /// <summary>
        /// Detect image dimension by opacity channel value and know if the image is filled with transparency pixels in solid area
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static System.Drawing.Rectangle GetSolidAreaInsideTransparentImage(string path, out bool solidAreaContainsTransparentPixels)
        {
            // Finds the bounding box of pixels with any opacity and sets the out flag when a pixel
            // inside that box is not fully opaque.
            solidAreaContainsTransparentPixels = false;
            using (var imageBitmap = (System.Drawing.Bitmap)System.Drawing.Image.FromFile(path))
            {
                var width = imageBitmap.Width;
                var height = imageBitmap.Height;

                //Reference Point Values
                var minX = width;
                var minY = height;
                var maxX = 0;
                var maxY = 0;

                //lock your image
                var bitmapData = imageBitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, imageBitmap.PixelFormat);

                // UnlockBits sits in finally so the bitmap is unlocked on every one of the early
                // returns below.
                try
                {
                    //Format Pixel Array
                    var Iptr = bitmapData.Scan0;
                    var iStep = bitmapData.Stride / bitmapData.Width;
                    var iBytes = bitmapData.Stride * bitmapData.Height;
                    byte[] rgbValuesA = new byte[(iBytes)];

                    //Copy Pixel Data To An Array
                    Marshal.Copy(Iptr, rgbValuesA, 0, iBytes);

                    //Get Near-Pixel Found From Access-Caution
                    for (var x = 0; x < width; x++)
                    {
                        for (var y = 0; y < height; y++)
                        {
                            //Consider Bit-Stride
                            var cIndex = y * bitmapData.Stride + x * iStep;
                            // Any alpha above 0 counts towards the box, so faint pixels also widen
                            // it.
                            var alpha = rgbValuesA[cIndex + 3];
                            //If The Pixel Is Striked Color, Save Points
                            if (alpha > 0)
                            {
                                if (x < minX) minX = x;
                                if (x > maxX) maxX = x;
                                if (y < minY) minY = y;
                                if (y > maxY) maxY = y;
                            }
                        }
                    }

                    //If None Of The Pixels Is Near-Striked-Color, Exit
                    if (minX >= maxX || minY >= maxY) return new System.Drawing.Rectangle();

                    // Box from first to last hit in each axis; the second scan covers X to X +
                    // Width − 1 and Y to Y + Height − 1.
                    var result = new System.Drawing.Rectangle() { X = minX, Y = minY, Width = maxX - minX, Height = maxY - minY };
                    // Stops at the first pixel below 255 inside the box, since one such pixel is
                    // enough to set the flag.
                    for (var xReg = result.X; xReg < result.X + result.Width; xReg++)
                    {
                        for (var yReg = result.Y; yReg < result.Y + result.Height; yReg++)
                        {
                            //Consider Bit-Stride
                            var cIndex = yReg * bitmapData.Stride + xReg * iStep;
                            var alpha = rgbValuesA[cIndex + 3];
                            //If The Pixel Is Striked Color, Save Points
                            if (alpha < 255)
                            {
                                solidAreaContainsTransparentPixels = true;
                                return result;
                            }
                        }
                    }

                    // Reached only when every scanned pixel in the box was fully opaque; the flag
                    // stays false.
                    return result;
                } finally {
                    // Runs after whichever return value was chosen above has been computed.
                    imageBitmap.UnlockBits(bitmapData);
                }
            }
        }

        /// <summary>
        /// Get the Rect containing all solid (alpha equal to 255) pixels
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static Int32Rect GetSolidImagePositionInsideFrame(string path)
        {
            // Same bounding-box scan as GetImagePositionInsideFrame but counting only pixels whose
            // alpha is exactly 255.
            using (var imageBitmap = (System.Drawing.Bitmap)System.Drawing.Image.FromFile(path))
            {
                var width = imageBitmap.Width;
                var height = imageBitmap.Height;

                //Reference Point Values
                var minX = width;
                var minY = height;
                var maxX = 0;
                var maxY = 0;

                //lock your image
                var bitmapData = imageBitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, imageBitmap.PixelFormat);

                //Format Pixel Array
                var Iptr = bitmapData.Scan0;
                var iStep = bitmapData.Stride / bitmapData.Width;
                var iBytes = bitmapData.Stride * bitmapData.Height;
                byte[] rgbValuesA = new byte[(iBytes)];

                //Copy Pixel Data To An Array
                Marshal.Copy(Iptr, rgbValuesA, 0, iBytes);

                //Get Near-Pixel Found From Access-Caution
                for (var x = 0; x < width; x++)
                {
                    for (var y = 0; y < height; y++)
                    {
                        //Consider Bit-Stride
                        var cIndex = y * bitmapData.Stride + x * iStep;
                        // A pixel with alpha 254 is excluded, so soft edges do not extend the box.
                        var alpha = rgbValuesA[cIndex + 3];
                        //If The Pixel Is Striked Color, Save Points
                        if (alpha == 255)
                        {
                            if (x < minX) minX = x;
                            if (x > maxX) maxX = x;
                            if (y < minY) minY = y;
                            if (y > maxY) maxY = y;
                        }
                    }
                }

                imageBitmap.UnlockBits(bitmapData);

                //If None Of The Pixels Is Near-Striked-Color, Exit
                if (minX >= maxX || minY >= maxY) return new Int32Rect();

                // No fully opaque pixel, or opaque pixels in a single row or column only, give an
                // empty rect.
                return new Int32Rect() { X = minX, Y = minY, Width = maxX - minX, Height = maxY - minY };
            }
        }

        /// <summary>
        /// The header check runs first, so the EXIF reader is used only for files that start like a
        /// JPEG; a file under four bytes throws from the header check.
        /// </summary>
        public static bool JpegAndNotsRGB(string path)
        { 
            return ContainsJpegHeader(path) && !sRGB(path);
        }

        /// <summary>
        /// Runs magick.exe from the ImageMagick folder under the application base directory on
        /// pathIn to produce pathOut, with optional commands placed between the two paths.
        /// </summary>
        public static void Magick(string pathIn, string pathOut, List<string> commands = null)
        {
            // The base directory is the folder the process was started from, not the current
            // working directory.
            var exePath = AppDomain.CurrentDomain.BaseDirectory;
            // print app is located inside a bin directory
            var magickPath = System.IO.Path.Combine(exePath, "ImageMagick");
            var magickExe = System.IO.Path.Combine(magickPath, "magick.exe");

            var arguments = new List<string>();
            // Paths are wrapped in double quotes so spaces in them survive as one argument; pathIn
            // a.jpg with commands -resize and 50% and pathOut b.png gives "a.jpg" -resize 50%
            // "b.png".
            arguments.Add("\"" + pathIn + "\"");
            if (commands != null)
            {
                // Commands are joined as given, separated by spaces, so any argument with spaces
                // must already be quoted by the caller.
                arguments.AddRange(commands);
            }
            arguments.Add("\"" + pathOut + "\"");

            // CreateNoWindow and the hidden window style keep a console window from appearing.
            var processInfo = new System.Diagnostics.ProcessStartInfo(magickExe) {
                Arguments = string.Join(" ", arguments.ToArray()),
                CreateNoWindow = true,
                WorkingDirectory = magickPath,
                WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden
            };
            var process = System.Diagnostics.Process.Start(processInfo);
            // Blocks the calling thread until ImageMagick exits.
            process.WaitForExit();
        }

        /// <summary>
        /// Same launch pattern as Magick but starts with the montage subcommand, lists every input
        /// path quoted in order, then the commands and the quoted output.
        /// </summary>
        public static void MagickMontage(List<string> pathsIn, string pathOut, List<string> commands = null)
        {
            var exePath = AppDomain.CurrentDomain.BaseDirectory;
            // print app is located inside a bin directory
            var magickPath = System.IO.Path.Combine(exePath, "ImageMagick");
            var magickExe = System.IO.Path.Combine(magickPath, "magick.exe");

            var arguments = new List<string>();
            // The subcommand has to come first, before any input path.
            arguments.Add("montage");
            foreach (var pathIn in pathsIn) {
                arguments.Add("\"" + pathIn + "\"");
            }
            if (commands != null)
            {
                arguments.AddRange(commands);
            }
            arguments.Add("\"" + pathOut + "\"");

            var processInfo = new System.Diagnostics.ProcessStartInfo(magickExe) {
                Arguments = string.Join(" ", arguments.ToArray()),
                CreateNoWindow = true,
                WorkingDirectory = magickPath,
                WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden
            };
            var process = System.Diagnostics.Process.Start(processInfo);
            process.WaitForExit();
        }

        /// <summary>
        /// Wraps an in-memory WPF bitmap through the registered IImagingService.
        /// </summary>
        public static IImage OpenImage(BitmapSource bitmapSource)
        {
            var service = ServiceManager.GetService<IImagingService>();
            return service.OpenImage(bitmapSource);
        }

        /// <summary>
        /// Opens the file through the registered IImagingService; the returned IImage is
        /// disposable, as OpenResizedBitmapSource shows, and belongs to the caller.
        /// </summary>
        public static IImage OpenImage(string path)
        {
            var service = ServiceManager.GetService<IImagingService>();
            return service.OpenImage(path);
        }

        /// <summary>
        /// Wraps a System.Drawing bitmap through the registered IImagingService.
        /// </summary>
        public static IImage OpenImage(Bitmap bitmap)
        {
            var service = ServiceManager.GetService<IImagingService>();
            return service.OpenImage(bitmap);
        }

        /// <summary>
        /// Opens the resized bitmap source.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="maxPixelSize">Size of the thumb.</param>
        /// <param name="angle">The angle.</param>
        /// <returns></returns>
        public static BitmapSource OpenResizedBitmapSource(
            string path,
            System.Windows.Size maxPixelSize,
            ImageDecodeResizeMode resizeMode = ImageDecodeResizeMode.Inner,
            double angle = 0
            )
        {
            // Decodes through OpenResizedImage with the same size rules, then keeps only the WPF
            // bitmap.
            var img = OpenResizedImage(path, maxPixelSize, resizeMode, angle);
            var source = img.BitmapSource;
            // The source is frozen before the IImage is disposed, and only the frozen source is
            // returned.
            source.Freeze();
            img.Dispose();
            return source;
        }

        /// <summary>
        /// Opens the resized image.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="maxPixelSize">Size of the thumb.</param>
        /// <param name="angle">The angle.</param>
        /// <returns></returns>
        public static IImage OpenResizedImage(
            string path,
            System.Windows.Size maxPixelSize,
            ImageDecodeResizeMode resizeMode = ImageDecodeResizeMode.Inner,
            double angle = 0
            )
        {
            // Opens an image scaled to fit maxPixelSize using the inner or outer size rule,
            // optionally rotated.
            var service = ServiceManager.GetService<IImagingService>();

            // prima di aprire, controlliamo se l'immagine originale ha dimensioni maggiori, in caso contrario apriamo quella originale
            // in modo da non andare ad upscalare immagini abbastanza piccole
            System.Windows.Size sizeOrigin = GetImageSizeInPixel(path);
            // Inner and outer modes choose between SizeUtils.GetInnerSize and GetOuterSize for the
            // target size computed from the original pixel size.
            System.Windows.Size size = resizeMode == ImageDecodeResizeMode.Inner ? SizeUtils.GetInnerSize(sizeOrigin, maxPixelSize) : SizeUtils.GetOuterSize(sizeOrigin, maxPixelSize);

            IImage result;
            // Resizing happens only when both target dimensions are smaller; if the original is
            // 4000 × 3000 and the target comes out 1000 × 750 the resized decode is used, while a
            // target equal to the original in either dimension opens it as is.
            if (size.Width < sizeOrigin.Width && size.Height < sizeOrigin.Height)
            {
                result = service.OpenResizedImage(path, size);
            }
            else
            {
                result = service.OpenImage(path);
            }

            // Only positive angles rotate; 0 and negative values leave the image as decoded.
            if (angle > 0)
            {
                result.Rotate(angle);
            }
            return result;
        }

        /// <summary>
        /// Reports whether the EXIF ColorSpace tag is present and equal to 1.
        /// </summary>
        public static bool sRGB(string path)
        {
            // check sRGB
            try
            {
                using (var fs = File.OpenRead(path))
                {
                    using (var reader = new ExifReader(fs))
                    {
                        ushort cs;
                        if (reader.GetTagValue((ushort)ExifLib.ExifTags.ColorSpace, out cs))
                        {
                            // Any other tag value gives false.
                            return cs == 1;
                        }
                    }
                }
            }
            catch {
            }
            // A missing tag, a file with no EXIF block or any read error also give false, so such
            // files are treated as not sRGB.
            return false;
        }

        // Return the nearest striked-color pixel found from pixels[]
        private static System.Drawing.Point getPoint(int minX, int maxX, int minY, int maxY, int stride, int bits, Byte[] pixels)
        {
            System.Drawing.Point result = System.Drawing.Point.Empty;
            int minPixlaValue = 1;
            bool contains = false;

            //Get Near-Pixel Found From Access-Caution
            for (int x = minX; x <= maxX; x++)
            {
                for (int y = minY; y <= maxY; y++)
                {
                    //Consider Bit-Stride
                    int cIndex = (y * stride) + (x * bits);
                    byte alpha = pixels[cIndex + 3]; //iBlobColors[3]=a
                    //If The Pixel Is Striked Color, Save Points
                    if (alpha >= minPixlaValue)
                    {
                        minPixlaValue = alpha;
                        result.X = x;
                        result.Y = y;
                    }
                    else //se ne trova uno meno opaco esco dall'algoritmo perchè esiste uno più vicino al muro di opacità
                    {
                        contains = true;
                    }
                }
            }

            if (contains) return result;
            return System.Drawing.Point.Empty;
        }
    }
}
