using System;
using System.IO;
using System.IO.Compression;

namespace ValnoRa.Base.Utils
{
    /// <summary>
    /// Compressed form: the 4-byte original length (BitConverter) followed by the GZip stream, the
    /// layout WebSharedUtils uses for strings.
    /// </summary>
    public static class CompressionUtils
    {
        public static byte[] CompressBytes(byte[] buffer)
        {
            using (var memoryStream = new MemoryStream())
            {
                memoryStream.Write(BitConverter.GetBytes(buffer.Length), 0, 4);
                using (var gZipStream = new GZipStream(memoryStream, CompressionMode.Compress, true))
                {
                    gZipStream.Write(buffer, 0, buffer.Length);
                }
                return memoryStream.ToArray();
            }
        }

        public static byte[] DecompressBytes(byte[] compressedBuffer)
        {
            var buffer = new byte[BitConverter.ToInt32(compressedBuffer, 0)];
            using (var gZipStream = new GZipStream(new MemoryStream(compressedBuffer, 4, compressedBuffer.Length - 4), CompressionMode.Decompress))
            {
                int read, offset = 0;
                while (offset < buffer.Length && (read = gZipStream.Read(buffer, offset, buffer.Length - offset)) > 0)
                {
                    offset += read;
                }
            }
            return buffer;
        }
    }
}
