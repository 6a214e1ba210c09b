using System;
using System.IO;

namespace Toolkit
{
    /// <summary>
    /// Base64 text of image bytes, as stored in the image XML strings.
    /// </summary>
    public static class Encryption
    {
        public static byte[] Base64DecodeToBytes(string sText)
        {
            return Convert.FromBase64String(sText);
        }

        public static string Base64EncodeStream(MemoryStream stream)
        {
            return Convert.ToBase64String(stream.ToArray());
        }
    }
}
