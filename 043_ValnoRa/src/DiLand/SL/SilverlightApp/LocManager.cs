/*
 * Keeps one ResourceDictionary whose merged dictionaries are the string files for the chosen
 * language plus Italian and English fallbacks. It returns strings from that dictionary by id,
 * formats any arguments and expands escaped newlines. The constructor selects Italian, so strings
 * resolve before any other language is chosen.
 */
using System;
using System.Windows;
using ValnoRa.Base;

namespace ValnoRa.DiLand.SL.SilverlightApp.Localization
{
    #region class LocManager

    /// <summary>
    /// Class that permits to load and manage strings stored in xaml resource files.
    /// </summary>
    public class LocManager : ILocManager
    {
        #region Fields

        private readonly ResourceDictionary resources = new ResourceDictionary();

        #endregion

        #region constructor

        public LocManager()
        {
            SelectLanguage("it");
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the current language.
        /// </summary>
        public string CurrentLanguage { get; private set; }

        #endregion

        #region public methods

        public ResourceDictionary GetResources()
        {
            return resources;
        }

        public string GetString(string stringId, params object[] args)
        {
            if (string.IsNullOrEmpty(stringId))
            {
                return string.Empty;
            }

			// Only ids with the S_ prefix are looked up; any other text is returned as given, so
			// literal labels pass through. A null lookup result is turned into an empty string on
			// the next line.
			string str = stringId.StartsWith("S_") ? (string)resources[stringId] : stringId;
            str = str ?? string.Empty;

            if (args != null && args.Length > 0)
            {
                // Formatto la stringa.
                str = (str != null) ? string.Format(str, args) : string.Empty;
            }

            // Turns the two characters backslash and n, as stored in the resource text, into a
            // real line break.
            str = str.Replace("\\n", Environment.NewLine);

            return str;
        }

        /// <summary>
        /// Select a new language.
        /// </summary>
        /// <param name="language">The new language</param>
        public void SelectLanguage(string language)
        {
            if (CurrentLanguage != language)
            {
                // Dictionaries merged later win on lookup, so the selected language overrides
                // English, which overrides Italian; for "fr" the chain is it, en, fr, and a key
                // missing from fr falls back to en.
                resources.MergedDictionaries.Clear();
                AddLanguage("it");
                AddLanguage("en");

                // For Italian variants Italian is added again above English, so "it-CH" resolves
                // it-CH, then it, then en; a null language that differs from the current one
                // throws here.
                if (language.StartsWith("it"))
                {
                    AddLanguage("it");                    
                }
                AddLanguage(language);

                CurrentLanguage = language;
            }
        }

        #endregion

        #region private methods

        private void AddLanguage(string language)
        {
            // Ignoro se non ha impostato il linguaggio o il linguaggio è nullo.
            if (!string.IsNullOrEmpty(language))
            {
                var uri = new Uri("/ValnoRa.DiLand.SL.SilverlightApp;component/Localization/Strings/" + language + ".xaml", UriKind.Relative);
                var dictionary = new ResourceDictionary { Source = uri };
                resources.MergedDictionaries.Add(dictionary);
            }
        }

        #endregion
    }

    #endregion
}
