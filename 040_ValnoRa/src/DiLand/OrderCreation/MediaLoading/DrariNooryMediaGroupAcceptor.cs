using System;
using System.IO;
using System.Linq;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
    /// <summary>
    /// Which files of a folder become media items: those with one of the extensions (any case) and
    /// at least minLength bytes long.
    /// </summary>
    public class DrariNooryMediaGroupAcceptor
    {
        private readonly string[] extensions;
        private readonly long minLength;

        public DrariNooryMediaGroupAcceptor(string[] extensions, long minLength)
        {
            this.extensions = extensions;
            this.minLength = minLength;
        }

        public bool Accept(FileInfo file)
        {
            return this.extensions.Any(x => string.Equals(x, file.Extension, StringComparison.OrdinalIgnoreCase)) && file.Length >= this.minLength;
        }
    }
}
