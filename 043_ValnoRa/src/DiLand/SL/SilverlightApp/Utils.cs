/*
 * Supplies the fixed choice lists the app offers: interface languages, calendar regions and
 * product cultures. Each call builds new objects, so callers may change what they get without
 * affecting later calls. Language entries pair a code with an S_ string id and a fixed
 * multilingual label. Regions pair a code with native and English names. Cultures are created from
 * two-letter names on enumeration.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ValnoRa.DiLand.SL.SilverlightApp
{
    #region class Utils

    /// <summary>
    /// Some utility methods.
    /// </summary>
    internal static class Utils
    {
        /// <summary>
        /// Restituisce le informazioni sulle lingue messe a disposizione dall'applicazione.
        /// </summary>
        /// <returns>Le informazioni relative alle lingue supportate dall'applicazione.</returns>
        public static List<SelectLanguageInfo> GetSelectLanguageInfos()
        {
            // Fourteen entries in display order. Id is the language code, Name is the resource id
            // that TranslatedName resolves, and FullName is shown as written, so it reads the same
            // in every language.
            return new List<SelectLanguageInfo>
                       {
                           new SelectLanguageInfo("en", "S_Config_Translation_English", "Inglese / English (EN)"),
                           new SelectLanguageInfo("fr", "S_Config_Translation_French", "Francese / French / Français (FR)"),
                           new SelectLanguageInfo("it", "S_Config_Translation_Italian", "Italiano / Italian (IT)"),
                           new SelectLanguageInfo("de", "S_Config_Translation_German", "Tedesco / German / Deutsch (DE)"),
                           new SelectLanguageInfo("es", "S_Config_Translation_Spanish", "Spagnolo / Spanish / Español (ES)"),
                           new SelectLanguageInfo("ru", "S_Config_Translation_Russian", "Russo / Russian / Pусский (RU)"),
                           new SelectLanguageInfo("el", "S_Config_Translation_Greek", "Greco / Greek / Ελληνικά (EL)"),
                           new SelectLanguageInfo("fi", "S_Config_Translation_Finnish", "Finlandese / Finnish / Suomi (FI)"),
                           new SelectLanguageInfo("ja", "S_Config_Translation_Japanese", "Giapponese / Japanese (JA)"),
                           new SelectLanguageInfo("cs", "S_Config_Translation_Czech", "Ceco / Czech / České (CS)"),
						   new SelectLanguageInfo("pl", "S_Config_Translation_Polish", "Polacco / Polish / Polskie (PL)"),
						   new SelectLanguageInfo("ro", "S_Config_Translation_Romanian", "Romeno / Romanian / Român (RO)"),
						   new SelectLanguageInfo("hu", "S_Config_Translation_Hungarian", "Ungherese / Hungarian / Magyar (HU)"),
						   new SelectLanguageInfo("uk", "S_Config_Translation_Ukrainian", "Ucraino / Ukrainian / Українська (UK)")
                       };
        }

		/// <summary>
		/// Restituisce le regioni del calendario fissato.
		/// </summary>
        /// <returns>Le <see cref="SelectRegionInfo">regioni</see> supportate.</returns>
		public static IEnumerable<SelectRegionInfo> GetCalendarRegions()
		{
            return new List<SelectRegionInfo>
                       {
                           new SelectRegionInfo("AT", "Österreich", "Austria"),
                           new SelectRegionInfo("AU", "Australia", "Australia"),
                           new SelectRegionInfo("BE", "Belgique", "Belgium"),
                           new SelectRegionInfo("CZ", "Česká\u00A0republika", "Czech Republic"),
                           new SelectRegionInfo("DE", "Deutschland", "Germany"),
                           new SelectRegionInfo("FI", "Suomi", "Finland"),
                           new SelectRegionInfo("FR", "Frañs", "France"),
                           new SelectRegionInfo("GB", "United Kingdom", "United Kingdom"),
                           new SelectRegionInfo("IT", "Italia", "Italy"),
                           new SelectRegionInfo("JA", "日本", "Japan"),
                           new SelectRegionInfo("NL", "Nederlân", "Netherlands"),
                           new SelectRegionInfo("NO", "Norge", "Norway"),
                           new SelectRegionInfo("PT", "Portugal", "Portugal"),
                           new SelectRegionInfo("RU", "Рәсәй", "Russia"),
                           new SelectRegionInfo("SV", "Ruoŧŧa", "Sweden"),
                           new SelectRegionInfo("SK", "Slovenská republika", "Slovakia"),
                           new SelectRegionInfo("US", "United States", "United States")
					   };
		}

        /// <summary>
        /// Restituisce le culture supportate per i prodotti.
        /// </summary>
        /// <returns>Le culture relative ai prodotti.</returns>
        public static IEnumerable<CultureInfo> GetProductCultures()
        {
            // Forty-one two-letter culture names; callers receive them in this order.
            var cultures = new List<string>
            {
                "cs", "da", "de", "et", "en", "es", "fr", "hr", "is", "it", "lv", "lb", "lt", "hu", "mt", "nl",
                "nb", "pl", "pt", "ro", "sq", "sk", "sl", "sr", "fi", "sv", "tr", "el", "be", "bg", "mk", "ru", "uk", "hy",
                "ka", "he", "ar", "hi", "ko", "zh", "ja"
            };

            // Select is deferred, so new CultureInfo objects are created on each enumeration, and
            // a name the platform rejects throws while enumerating, not when this method returns.
            return cultures.Select(x => new CultureInfo(x));
        }
    }

    #endregion
}
