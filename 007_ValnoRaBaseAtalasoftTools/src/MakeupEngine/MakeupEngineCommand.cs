/*
 * Runs an external makeup tool on an image as an in-place image command. PerformActualCommand
 * saves the source as a BMP in a temporary directory. RunTool then starts the tool from the
 * MakeupEngine folder under the application base, passing the quoted input path, output path and
 * filter, and waits for it to exit. The output BMP is read, converted to the source's pixel format
 * if it differs, and its colour bytes are copied back over the source. A static lock lets only one
 * run at a time proceed across all instances.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using Atalasoft.Imaging.ImageProcessing;
using Atalasoft.Imaging;
using Atalasoft.Imaging.ImageProcessing.Effects;
using System.IO;
using Atalasoft.Imaging.ImageProcessing.Filters;
using Atalasoft.Imaging.Codec;
using ValnoRa.Base.IO;
using System.Diagnostics;

namespace ValnoRa.Base.AtalasoftTools.MakeupEngine
{
    public class MakeupEngineCommand : ImageCommand
    {
        /// <summary>
        /// Shared by all instances and held for the whole of PerformActualCommand, from saving the
        /// input to copying the result back.
        /// </summary>
        private static readonly object syncObject = new object();

        /// <summary>
        /// The ten formats this command accepts. Because CanApplyToAnyPixelFormat returns false,
        /// ApplyCommand does not switch this command to any-format mode.
        /// </summary>
        private static PixelFormat[] supportedPixelFormats = new PixelFormat[]
        {
            PixelFormat.Pixel24bppBgr,
            PixelFormat.Pixel8bppGrayscale,
            PixelFormat.Pixel32bppBgr,
            PixelFormat.Pixel8bppIndexed,
            PixelFormat.Pixel32bppBgra,
            PixelFormat.Pixel32bppCmyk,
            PixelFormat.Pixel16bppGrayscaleAlpha,
            PixelFormat.Pixel16bppGrayscale,
            PixelFormat.Pixel48bppBgr,
            PixelFormat.Pixel64bppBgra
        };

        private readonly string filter;

        public MakeupEngineCommand(string filter)
        {
            this.filter = filter;
        }

        public override bool CanApplyToAnyPixelFormat
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The result is written into the source image itself, which is why ConstructFinalImage
        /// supplies no destination image.
        /// </summary>
        public override bool InPlaceProcessing
        {
            get
            {
                return true;
            }
        }

        public override PixelFormat[] SupportedPixelFormats
        {
            get
            {
                return supportedPixelFormats;
            }
        }

        protected override AtalaImage ConstructFinalImage(AtalaImage image)
        {
            return null;
        }

        /// <summary>
        /// Wraps a value in double quotes using Windows command-line escaping: backslashes are
        /// doubled only before a quote or the closing quote, and each quote gets one extra
        /// backslash. For example, C:\dir\ becomes "C:\dir\\", a"b becomes "a\"b", and null becomes
        /// an empty pair of quotes.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            var builder = new StringBuilder("\"");
            var backslashCount = 0;

            foreach (var character in value ?? string.Empty)
            {
                if (character == '\\')
                {
                    backslashCount++;
                    continue;
                }

                if (character == '"')
                {
                    // A run of n backslashes before a quote becomes 2n+1 backslashes so the quote
                    // stays literal; for example, a\"b becomes a\\\"b.
                    builder.Append('\\', backslashCount * 2 + 1);
                }
                else
                {
                    builder.Append('\\', backslashCount);
                }

                backslashCount = 0;
                builder.Append(character);
            }

            // Trailing backslashes are doubled so that the closing quote is not read as escaped.
            builder.Append('\\', backslashCount * 2);
            builder.Append('"');

            return builder.ToString();
        }

        /// <summary>
        /// Returns the text of the .txt file derived from the tool's path if the tool wrote one,
        /// and otherwise an empty string. It also returns empty when the executable is absent, and
        /// any exception ends the run with whatever text was read so far.
        /// </summary>
        private string RunTool(string pathIn, string pathOut, string filter)
        {
            var result = string.Empty;

            try
            {
                var baseDirectoryPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MakeupEngine");

                var path = Path.Combine(baseDirectoryPath, "ValnoRa.Base.MakeupEngineTools.exe");

                if (File.Exists(path))
                {
                    var resultFileInfo = new FileInfoEx(path).GetFileWithChangedExtension(".txt");

                    // A result file left from an earlier run is removed first, so only text
                    // written by this run is returned.
                    resultFileInfo.SafeDelete();

                    var processInfo = new ProcessStartInfo(path)
                    {
                        Arguments = string.Format("{0} {1} {2}", QuoteArgument(pathIn), QuoteArgument(pathOut), QuoteArgument(filter)),
                        CreateNoWindow = true,
                        WorkingDirectory = baseDirectoryPath,
                        WindowStyle = ProcessWindowStyle.Hidden
                    };

                    var process = Process.Start(processInfo);

                    // Blocks until the tool exits, so the output BMP and the result file are
                    // complete before they are checked.
                    process.WaitForExit();

                    if (resultFileInfo.Exists == true)
                    {
                        result = resultFileInfo.ReadAllText();

                        resultFileInfo.SafeDelete();
                    }
                }
            }
            catch (System.Exception)
            {
            }

            return result;
        }

        protected override AtalaImage PerformActualCommand(AtalaImage source, AtalaImage dest, Rectangle imageArea, ref ImageResults results)
        {
            lock (syncObject)
            {
                using (var temporaryPath = new TemporaryContext())
                {
                    var directoryInfo = temporaryPath.GetDirectory();

                    var fileInfoIn = directoryInfo.GetChildFile("PathIn.bmp");
                    var fileInfoOut = directoryInfo.GetChildFile("PathOut.bmp");

                    source.Save(fileInfoIn.FullName, new BmpEncoder(), null);

                    this.RunTool(fileInfoIn.FullName, fileInfoOut.FullName, this.filter);

                    // If the tool produced no output, the source is left unchanged and null is
                    // returned.
                    if (fileInfoOut.Exists == false)
                    {
                        return null;
                    }

                    var imageBuffer = new AtalaImage(fileInfoOut.FullName);

                    try
                    {
                        // Converting the tool's output to the source's format gives it the same
                        // byte layout per pixel as the source, which the copy loops below rely on.
                        if (source.PixelFormat != imageBuffer.PixelFormat)
                        {
                            var tempBuffer = imageBuffer.GetChangedPixelFormat(source.PixelFormat);
                            
                            imageBuffer.Dispose();
                            
                            imageBuffer = tempBuffer;    
                        }

                        var imageBufferPixelMemory = imageBuffer.PixelMemory;

                        using (var imageBufferPixelAccessor = imageBufferPixelMemory.AcquirePixelAccessor())
                        {
                            // This is taken from the buffer after any conversion, so it equals the
                            // source's bytes per pixel, for example 3 for 24bpp BGR and 8 for
                            // 64bpp BGRA.
                            var bytesPerPixel = imageBuffer.ColorDepth / 8;

                            // Single-byte formats are returned untouched.
                            if (bytesPerPixel == 1)
                            {
                                // Of the supported formats, 8bpp grayscale and 8bpp indexed reach
                                // this return, which discards the tool's output; the finally block
                                // still disposes the buffer.
                                return source;
                            }

                            // Only the colour bytes of each pixel are copied, so any alpha bytes
                            // keep the source's value.
                            var channelBytes = source.PixelFormat == PixelFormat.Pixel32bppBgra || source.PixelFormat == PixelFormat.Pixel64bppBgra
                                ? bytesPerPixel * 3 / 4
                                : source.PixelFormat == PixelFormat.Pixel16bppGrayscaleAlpha ? bytesPerPixel / 2 : bytesPerPixel;

                            // The number of bytes copied per pixel works out as follows: 32bpp
                            // BGRA copies 3 of 4, 64bpp BGRA copies 6 of 8, 16bpp grayscale-alpha
                            // copies 1 of 2, and every other multi-byte format copies all its
                            // bytes. The array has room for full pixels but is filled packed,
                            // channelBytes per pixel, in row-major order.
                            var bytePixelArray = new byte[source.Width * source.Height * bytesPerPixel];
                            var bytePixelIndex = 0;

                            // Rows are counted by the buffer's height and columns by the source's
                            // width, so the output is expected to have the source's dimensions.
                            for (int y = 0; y < imageBufferPixelMemory.Height; y++)
                            {
                                var imageBufferScanLine = imageBufferPixelAccessor.GetReadOnlyScanline(y);

                                for (int x = 0; x < source.Width; x++)
                                {
                                    var pixelIndex = x * bytesPerPixel;

                                    for (int c = 0; c < channelBytes; c++)
                                    {
                                        bytePixelArray[bytePixelIndex++] = imageBufferScanLine[pixelIndex + c];
                                    }
                                }
                            }

                            // Restarting at zero replays the packed bytes in the same row and
                            // column order in which they were read.
                            bytePixelIndex = 0;

                            var sourcePixelMemory = source.PixelMemory;

                            using (var sourcePixelAccessor = sourcePixelMemory.AcquirePixelAccessor())
                            {
                                for (int y = 0; y < sourcePixelMemory.Height; y++)
                                {
                                    var sourceScanLine = sourcePixelAccessor.AcquireScanline(y);

                                    for (int x = 0; x < source.Width; x++)
                                    {
                                        var pixelIndex = x * bytesPerPixel;

                                        for (int c = 0; c < channelBytes; c++)
                                        {
                                            sourceScanLine[pixelIndex + c] = bytePixelArray[bytePixelIndex++];
                                        }
                                    }

                                    sourcePixelAccessor.ReleaseScanline();
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Disposes whichever buffer is current, which is the converted one if a
                        // conversion happened, on every exit path including the early return.
                        imageBuffer.Dispose();
                    }
                }
            }

            // The result lives in source, and null is returned here as it is from
            // ConstructFinalImage.
            return null;
        }

        protected override void VerifyProperties(AtalaImage image)
        {
            //Nothing needed here.
        }
    }
}
