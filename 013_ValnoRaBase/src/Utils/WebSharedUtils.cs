using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace ValnoRa.Base.Utils
{
    public static class WebSharedUtils
    {
        #region Metodi pubblici
        /// <summary>
        /// Compresssione in GZip e conversione in base64 della stringa in ingresso.
        /// </summary>
        /// <param name="str">Stringa da comprimere e convertire in base64.</param>
        /// <returns>Risultato della compressione e conversione.</returns>
        public static string CompressString(string str)
        {
            if (!String.IsNullOrEmpty(str))
            {
                var uncompressedBuffer = Encoding.UTF8.GetBytes(str);
                var compressedBuffer = CompressBytes(uncompressedBuffer);
                return Convert.ToBase64String(compressedBuffer);

            }
            return String.Empty;
        }

        /// <summary>
        /// Convert from base64 and Gzip decompression of the input string.
        /// </summary>
        /// <param name="compressedString">Compressed and base64 encoded string to decompress.</param>
        /// <returns>Result of decompression and conversion.</returns>
        public static string DecompressString(this string compressedString)
        {
            if (!String.IsNullOrEmpty(compressedString))
            {
                var compressedBuffer = Convert.FromBase64String(compressedString);
                var decompressedBuffer = DecompressBytes(compressedBuffer);
                return Encoding.UTF8.GetString(decompressedBuffer);

            }
            return String.Empty;
        }

        /// <summary>
        /// Evaluate the expiration date of the given activation code.
        /// </summary>
        /// <param name="activationCode">Activation code.</param>
        /// <returns>Expiration date or <see cref="DateTime.MaxValue"/> if given code can't evaluate the expiration date.</returns>
        public static DateTime GetExpirationDateByActivationCode(string activationCode)
        {
            // Only codes starting with "3" carry an expiry; any other code never expires. A null
            // code throws here.
            if (activationCode.StartsWith("3"))
            {
                // Characters 8 to 11 hold a day count, so the code must be at least 12 characters
                // long and those four must be digits, or this throws. For example "0400" gives 400
                // days.
                int expireDays = Int32.Parse(activationCode.Substring(8, 4));
                // Day zero of the count, so "0000" expires on 1 January 2013 and "0400" on 5
                // February 2014.
                var baseDate = new DateTime(2013, 1, 1);
                return baseDate.AddDays(expireDays);
            }

            return DateTime.MaxValue;
        }

        /// <summary>
        /// Efettua l'hash della stringa in ingresso.
        /// </summary>
        /// <param name="str">Stringa da hashare.</param>
        /// <returns>Hash della stringa.</returns>
        public static string HashString(this string str)
        {
            using (var md5Provider = new MD5CryptoServiceProvider())
            {
                var buffer = md5Provider.ComputeHash(Encoding.UTF8.GetBytes(str));
                var stringBuilder = new StringBuilder();

                foreach (byte b in buffer)
                {
                    // Two uppercase hex digits per byte, so the result is always 32 characters.
                    stringBuilder.Append(b.ToString("X2"));
                }

                return stringBuilder.ToString();
            }
        }

        /// <summary>
        /// The output is a 4-byte original length (BitConverter, so machine byte order) followed by
        /// the GZip stream. DecompressBytes relies on this layout.
        /// </summary>
        private static byte[] CompressBytes(byte[] buffer)
        {
            using (var memoryStream = new MemoryStream())
            {
                // leaveOpen is true so the memory stream survives the GZip dispose. The GZip
                // stream must be disposed before reading so that its final block and footer get
                // written.
                using (var gZipStream = new GZipStream(memoryStream, CompressionMode.Compress, true))
                {
                    gZipStream.Write(buffer, 0, buffer.Length);
                }

                var memoryStreamBuffer = new byte[memoryStream.Length];
                memoryStream.Position = 0;
                memoryStream.Read(memoryStreamBuffer, 0, memoryStreamBuffer.Length);

                var gZipBuffer = new byte[memoryStreamBuffer.Length + 4];
                Buffer.BlockCopy(memoryStreamBuffer, 0, gZipBuffer, 4, memoryStreamBuffer.Length);
                // The prefix stores the uncompressed byte count, not the compressed one, so the
                // reader can size its buffer exactly.
                Buffer.BlockCopy(BitConverter.GetBytes(buffer.Length), 0, gZipBuffer, 0, 4);
                return gZipBuffer;
            }
        }

        private static byte[] DecompressBytes(byte[] compressedBuffer)
        {
            using (var memoryStream = new MemoryStream())
            {
                // The input must be at least 4 bytes long, or this throws.
                int decompressedDataLength = BitConverter.ToInt32(compressedBuffer, 0);
                memoryStream.Write(compressedBuffer, 4, compressedBuffer.Length - 4);

                var decompressedBuffer = new byte[decompressedDataLength];

                memoryStream.Position = 0;
                using (var gZipStream = new GZipStream(memoryStream, CompressionMode.Decompress))
                {
                    // Read is called until the buffer is full or the stream ends. If it ends early,
                    // the tail stays zero.
                    int totalRead = 0;
                    int read;
                    while (totalRead < decompressedBuffer.Length &&
                           (read = gZipStream.Read(decompressedBuffer, totalRead, decompressedBuffer.Length - totalRead)) > 0)
                    {
                        totalRead += read;
                    }
                }

                return decompressedBuffer;
            }
        }
        #endregion
    }
}
