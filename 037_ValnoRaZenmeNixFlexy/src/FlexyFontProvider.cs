using System.Windows.Media;

namespace ValnoRa.ZenmeNix.Flexy
{
    public abstract class FlexyFontProvider
    {
        /// <summary>
        /// Obtiene el custom font.
        /// </summary>
        /// <param name="familyName">Nombre de la familia de la fuente.</param>
        /// <returns>El objeto flexyFont asociado a la fontfamily o null.</returns>
        public abstract FlexyFont GetFont(string familyName);
    }

    /// <summary>
    /// Custom font entry keyed by family name. FontSource may be null, in which case text controls
    /// keep their default source.
    /// </summary>
    public class FlexyFont
    {
        public FlexyFont(string familyName)
        {
            FamilyName = familyName;
        }

        public string FamilyName { get; private set; }
        public FontSource FontSource { get; set; }
        public FontFamily FontFamily { get; set; }
    }
}
