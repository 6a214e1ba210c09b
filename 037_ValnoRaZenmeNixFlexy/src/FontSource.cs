using System.IO;
using System.Linq;
using System.Windows.Media;

namespace ValnoRa.ZenmeNix.Flexy
{
    /// <summary>
    /// Desktop form of Silverlight's FontSource: a font file handed over as a stream. WPF reads
    /// fonts from files, so the stream is saved to a temporary file and its first family is kept.
    /// </summary>
    public class FontSource
    {
        public FontSource(Stream stream)
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".ttf");
            using (var file = File.Create(path))
            {
                stream.CopyTo(file);
            }
            FontFamily = Fonts.GetFontFamilies(path).FirstOrDefault();
        }

        public FontFamily FontFamily { get; private set; }
    }
}
