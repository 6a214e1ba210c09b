// Stand-in for ExifLib's ExifReader (the outside library is not to be had): reads an image's EXIF
// tags through System.Drawing's PropertyItems, with the members the callers use.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;

namespace ExifLib
{
    public class ExifReader : IDisposable
    {
        private readonly Dictionary<int, PropertyItem> items = new Dictionary<int, PropertyItem>();

        private bool bigEndian;

        public ExifReader(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
                Load(stream);
        }

        public ExifReader(Stream stream)
        {
            Load(stream);
        }

        public bool GetTagValue<T>(ExifTags tag, out T result)
        {
            return GetTagValue((ushort)tag, out result);
        }

        /// <summary>
        /// False when the tag is missing or its value is not text, a short or a long; EXIF dates
        /// ("yyyy:MM:dd HH:mm:ss") are read as DateTime.
        /// </summary>
        public bool GetTagValue<T>(ushort tagId, out T result)
        {
            result = default(T);
            PropertyItem item;
            if (!items.TryGetValue(tagId, out item) || item.Value == null || item.Value.Length == 0)
                return false;
            object value;
            switch (item.Type)
            {
                case 2:
                    string text = Encoding.ASCII.GetString(item.Value).TrimEnd('\0');
                    DateTime date;
                    if (typeof(T) != typeof(DateTime))
                        value = text;
                    else if (DateTime.TryParseExact(text, "yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                        value = date;
                    else
                        return false;
                    break;
                case 3:
                    value = (ushort)Number(item.Value, 2);
                    break;
                case 4:
                    value = (uint)Number(item.Value, 4);
                    break;
                default:
                    return false;
            }
            result = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            return true;
        }

        /// <summary>
        /// The JPEG thumbnail kept in the EXIF data (GDI+'s thumbnail data tag 0x501B), or null
        /// when the image has none.
        /// </summary>
        public byte[] GetJpegThumbnailBytes()
        {
            PropertyItem item;
            return items.TryGetValue(0x501B, out item) ? item.Value : null;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// libgdiplus (Mono) reads EXIF only from a file, not from a stream, and hands the values over
        /// in the file's byte order, where GDI+ turns them to the machine's.
        /// </summary>
        private void Load(Stream stream)
        {
            var file = stream as FileStream;
            using (var image = file != null ? Image.FromFile(file.Name) : Image.FromStream(stream, false, false))
                foreach (var item in image.PropertyItems)
                    items[item.Id] = item;
            if (file != null && Type.GetType("Mono.Runtime") != null)
            {
                var head = new byte[65536];
                bigEndian = Encoding.ASCII.GetString(head, 0, file.Read(head, 0, head.Length)).Contains("Exif\0\0MM");
            }
        }

        private long Number(byte[] bytes, int size)
        {
            long n = 0;
            for (int i = 0; i < size; i++)
                n |= (long)bytes[bigEndian ? size - 1 - i : i] << (8 * i);
            return n;
        }
    }
}
