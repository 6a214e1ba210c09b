using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation
{
    /// <summary>
    /// A language the kiosk can show: one string table (Localization/Xaml/{id}.xaml) each.
    /// </summary>
    public class SelectLanguageInfo
    {
        public SelectLanguageInfo(string id)
        {
            this.Id = id;
            CultureInfo culture;
            try
            {
                culture = new CultureInfo(id);
            }
            catch (CultureNotFoundException)
            {
                culture = CultureInfo.InvariantCulture;
            }

            this.LanguageId = culture.TwoLetterISOLanguageName;
            this.FullName = culture.EnglishName;
            this.NativeName = culture.NativeName;
            this.Style = "SelectLanguage_" + id;
            this.VisibleByDefault = true;
        }

        public string FullName { get; private set; }

        public string Id { get; private set; }

        public string LanguageId { get; private set; }

        public string NativeName { get; private set; }

        /// <summary>
        /// The style of the language's button.
        /// </summary>
        public string Style { get; private set; }

        /// <summary>
        /// The name in the language shown now; the native name where it has no translation.
        /// </summary>
        public string TranslatedName
        {
            get
            {
                string name = ValnoRa.Base.Lang.LocManager.GetString("S_Languages_" + this.Id);
                return string.IsNullOrEmpty(name) ? this.NativeName : name;
            }
        }

        public bool VisibleByDefault { get; private set; }

        /// <summary>
        /// The languages receipts can be printed in: those of the kiosk.
        /// </summary>
        public static List<SelectLanguageInfo> GetReceiptLanguageInfos()
        {
            return GetSelectLanguageInfos();
        }

        /// <summary>
        /// A language per string table shipped (or downloaded), by id.
        /// </summary>
        public static List<SelectLanguageInfo> GetSelectLanguageInfos()
        {
            var entries = DiLandApp.Core.FileSystemEntries;
            return new[] { entries.XamlLocalizationDirectory, entries.OnlineXamlLocalizationDirectory }
                .Where(x => x.Exists)
                .SelectMany(x => Directory.GetFiles(x.FullName, "*.xaml"))
                .Select(Path.GetFileNameWithoutExtension)
                .Distinct()
                .OrderBy(x => x)
                .Select(x => new SelectLanguageInfo(x))
                .ToList();
        }
    }
}
