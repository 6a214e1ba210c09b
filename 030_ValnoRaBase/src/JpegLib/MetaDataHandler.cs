/*
 * Captures the APPn segments that follow a JPEG's start-of-image marker and replays them into
 * another stream. SaveMetadata walks the markers from offset 2 and appends the raw segment bytes
 * to an in-memory buffer. WriteMetadata later copies that buffer out, so it emits nothing until
 * SaveMetadata has run.
 */
using System;
using System.IO;

namespace JpegLib
{
    public class MetaDataHandler : IDisposable
    {
        private Stream _originalMetadata = new MemoryStream();

        /// <summary>
        /// Copies bytes from startPosition up to endPosition, stopping early if the input ends.
        /// </summary>
        private static void CopyStream(Stream inputStream, Stream outputStream, int startPosition, long endPosition)
        {
            inputStream.Seek(startPosition, SeekOrigin.Begin);

            var outputBuffer = new byte[2048];
            while (inputStream.Position < endPosition)
            {
                var remaining = (int) Math.Min(2048, endPosition - inputStream.Position);
                var read = inputStream.Read(outputBuffer, 0, remaining);
                if (read <= 0)
                {
                    break;
                }
                outputStream.Write(outputBuffer, 0, read);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _originalMetadata.Dispose();
            }
        }

        /// <summary>
        /// Swapping the bytes makes BitConverter read the big-endian marker correctly on a
        /// little-endian host.
        /// </summary>
        private static ushort GetAppId(Stream inputJpeg)
        {
            var appIdBytes = new byte[2];
            inputJpeg.Read(appIdBytes, 0, 2);
            ReverseFirstTwoBytes(appIdBytes);
            return (ushort) BitConverter.ToInt16(appIdBytes, 0);
        }

        private static void ReverseFirstTwoBytes(byte[] buffer)
        {
            var temp = buffer[0];
            buffer[0] = buffer[1];
            buffer[1] = temp;
        }

        public void SaveMetadata(Stream inputJpeg)
        {
            inputJpeg.Seek(2, SeekOrigin.Begin);

            var lengthBytes = new byte[2];

            for (var appId = GetAppId(inputJpeg); appId >= 0xFFE0 && appId <= 0xFFEF; appId = GetAppId(inputJpeg))
            {
                var lengthRead = inputJpeg.Read(lengthBytes, 0, 2);
                ReverseFirstTwoBytes(lengthBytes);

                var length = (ushort) BitConverter.ToInt16(lengthBytes, 0);
                // A truncated or impossible length rewinds over the length bytes and ends the
                // walk.
                if (lengthRead < 2 || length < 2)
                {
                    inputJpeg.Seek(-lengthRead, SeekOrigin.Current);
                    break;
                }
                inputJpeg.Seek(length - 2, SeekOrigin.Current);
            }
            if (inputJpeg.Position > 5)
            {
                // Position - 2 drops the last marker read. Example: an APP0 of length 16 at offset
                // 2 leaves Position at 22 after the next marker is read, so bytes 2 to 19 are
                // copied.
                CopyStream(inputJpeg, _originalMetadata, 2, inputJpeg.Position - 2);
            }
        }

        public void WriteMetadata(Stream outputJpeg)
        {
            CopyStream(_originalMetadata, outputJpeg, 0, _originalMetadata.Length);
        }
    }
}
