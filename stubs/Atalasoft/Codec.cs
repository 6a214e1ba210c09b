// Stand-in for Atalasoft DotImage's codecs (Atalasoft.Imaging.Codec, .Metadata): encoders and the image
// header/EXIF readers, done with System.Drawing's own codecs and property items.
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace Atalasoft.Imaging.Codec
{
    public class ImageEncoder
    {
        /// <summary>The file format of each ImageType, in the enum's order.</summary>
        internal static readonly ImageFormat[] Formats = { null, ImageFormat.Bmp, ImageFormat.Jpeg, ImageFormat.Png, ImageFormat.Gif, ImageFormat.Tiff };

        readonly ImageFormat format;
        readonly int quality;

        internal ImageEncoder(ImageFormat format, int quality = -1)
        {
            this.format = format ?? throw new NotSupportedException();
            this.quality = quality;
        }

        /// <summary>Saves in the format and writes the image's resolution into a JPEG's JFIF or a BMP's header.</summary>
        internal void Save(Bitmap bitmap, Stream stream)
        {
            var buffer = new MemoryStream();
            if (quality < 0)
            {
                bitmap.Save(buffer, format);
            }
            else
            {
                using (var parameters = new EncoderParameters(1))
                {
                    parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
                    bitmap.Save(buffer, ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == format.Guid), parameters);
                }
            }
            var bytes = buffer.ToArray();
            int x = (int)Math.Round(bitmap.HorizontalResolution), y = (int)Math.Round(bitmap.VerticalResolution);
            if (x > 0 && y > 0 && format.Equals(ImageFormat.Jpeg) && bytes.Length > 18 && bytes[6] == 'J' && bytes[7] == 'F')
            {
                bytes[13] = 1;
                bytes[14] = (byte)(x >> 8);
                bytes[15] = (byte)x;
                bytes[16] = (byte)(y >> 8);
                bytes[17] = (byte)y;
            }
            else if (x > 0 && y > 0 && format.Equals(ImageFormat.Bmp))
            {
                BitConverter.GetBytes((int)Math.Round(x / 0.0254)).CopyTo(bytes, 38);
                BitConverter.GetBytes((int)Math.Round(y / 0.0254)).CopyTo(bytes, 42);
            }
            stream.Write(bytes, 0, bytes.Length);
        }
    }

    public class JpegEncoder : ImageEncoder
    {
        public JpegEncoder() : this(80)
        {
        }

        public JpegEncoder(int quality) : base(ImageFormat.Jpeg, quality)
        {
        }
    }

    public class BmpEncoder : ImageEncoder
    {
        public BmpEncoder() : base(ImageFormat.Bmp)
        {
        }
    }

    public class ImageInfo
    {
        public Size Size { get; internal set; }

        public ImageType ImageType { get; internal set; }

        public Dpi Resolution { get; internal set; }
    }

    public static class RegisteredDecoders
    {
        public static ImageInfo GetImageInfo(string fileName)
        {
            using (var image = Image.FromFile(fileName))
            {
                return new ImageInfo
                {
                    Size = image.Size,
                    ImageType = (ImageType)Math.Max(0, Array.FindIndex(ImageEncoder.Formats, f => f != null && f.Guid == image.RawFormat.Guid)),
                    Resolution = new Dpi(image.HorizontalResolution, image.VerticalResolution, ResolutionUnit.Inch)
                };
            }
        }
    }
}

namespace Atalasoft.Imaging.Metadata
{
    public delegate void ImageFileIOEventHandler(object sender, ImageStreamEventArgs e);

    public class ImageStreamEventArgs : EventArgs
    {
        internal ImageStreamEventArgs(Stream stream) { Stream = stream; }

        public Stream Stream { get; }
    }

    public class ExifTag
    {
        internal ExifTag(string description, object data) { Description = description; Data = data; }

        public string Description { get; }

        public object Data { get; }
    }

    public class ExifCollection : Collection<ExifTag>
    {
    }

    /// <summary>
    /// Reads a file's EXIF tags; Orientation comes as its EXIF text ("right top", ...), other tags as
    /// raw bytes under their hex id. An embedded thumbnail is handed to the handler as a stream.
    /// </summary>
    public class MetadataContainer
    {
        static readonly string[] Orientations = { "", "top left", "top right", "bottom right", "bottom left", "left top", "right top", "right bottom", "left bottom" };

        public MetadataContainer(string fileName, int frameIndex, ImageFileIOEventHandler handler)
        {
            ExifData = new ExifCollection();
            using (var image = Image.FromFile(fileName))
            {
                foreach (var item in image.PropertyItems)
                {
                    if (item.Id == 0x0112)
                    {
                        // One byte of the short is 0, whichever byte order the decoder hands over.
                        int value = item.Value[0] | item.Value[1];
                        ExifData.Add(new ExifTag("Orientation", value < Orientations.Length ? Orientations[value] : value.ToString()));
                    }
                    else if (item.Id == 0x501B)
                    {
                        handler?.Invoke(this, new ImageStreamEventArgs(new MemoryStream(item.Value)));
                    }
                    else
                    {
                        ExifData.Add(new ExifTag("0x" + item.Id.ToString("X4"), item.Value));
                    }
                }
            }
        }

        public ExifCollection ExifData { get; }
    }
}
