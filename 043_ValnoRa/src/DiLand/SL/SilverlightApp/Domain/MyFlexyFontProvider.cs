using System.IO;
using System.Windows.Media;
using ValnoRa.Base.IO;
using ValnoRa.ZenmeNix.Flexy;

namespace ValnoRa.DiLand.SL.SilverlightApp.Domain
{
    /// <summary>
    /// Fonts of the compositions: a family with a file &lt;family&gt;.ttf among the embedded fonts
    /// comes from that file, any other is the installed family of that name.
    /// </summary>
    public class MyFlexyFontProvider : FlexyFontProvider
    {
        private readonly DirectoryInfoEx fontsDirectory;

        /// <summary>
        /// With a null directory, the repository's embedded fonts directory is used.
        /// </summary>
        public MyFlexyFontProvider(DirectoryInfoEx fontsDirectory)
        {
            this.fontsDirectory = fontsDirectory;
        }

        public override FlexyFont GetFont(string familyName)
        {
            var font = new FlexyFont(familyName) { FontFamily = new FontFamily(familyName) };
            var file = (fontsDirectory ?? DiLandRepository.Current.EmbeddedFontsDirectory).GetChildFile(familyName + ".ttf");
            if (file.Exists)
            {
                using (var stream = File.OpenRead(file.FullName))
                {
                    font.FontSource = new FontSource(stream);
                }
                font.FontFamily = font.FontSource.FontFamily ?? font.FontFamily;
            }
            return font;
        }
    }
}
