using System.Globalization;

namespace IXVONO.I18N
{
    /// <summary>
    /// A screen that sets its captions from the localized strings of a culture.
    /// </summary>
    public interface ITranslatable
    {
        void TranslateMe(CultureInfo ci);
    }
}
