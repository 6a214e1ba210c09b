/*
 * Builds language options from a semicolon-separated list of ids in the settings. When that
 * setting is empty, it falls back to the languages marked visible by default. Subclasses decide
 * what choosing an option does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ValnoRa.Base;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal abstract class SelectLanguageBaseViewStep : SelectOptionViewStep
    {
        public SelectLanguageBaseViewStep()
        {
            Title = "S_Views_SelectLanguage_Title";
        }

        protected override void AddOptions(Action<Option> add)
        {
            string availableLanguages = DiLandApp.Core.Settings.AvailableLanguages;
            var selectLanguageInfos = SelectLanguageInfo.GetSelectLanguageInfos();
            // When the setting is null or empty, the list is built from the visible-by-default
            // ids, so ids "it" and "en" give "it;en".
            if (string.IsNullOrEmpty(availableLanguages))
            {
                List<string> ids = new List<string>();
                foreach (var item in selectLanguageInfos)
                {
                    if (item.VisibleByDefault)
                    {
                        ids.Add(item.Id);
                    }
                }
                availableLanguages = string.Join(";", ids.ToArray());
            }

            // Options follow the order of the list. Empty entries, as in "it;;en", and unknown ids
            // match no info and are skipped. A repeated id adds a repeated option.
            var languages = availableLanguages.Split(';');
            for (int i = 0; i < languages.Length; i++)
            {
                var language = languages[i];
                var item = selectLanguageInfos.FirstOrDefault(x => x.Id == language);
                if (item != null)
                {
                    var style = this.GetStyleByLanguage(language);
                    if (!string.IsNullOrEmpty(style))
                    { 
                      // The option shows the language's style and passes LanguageId, not Id, as
                      // the argument that SelectOption receives. Languages without a style are
                      // left out.
                      add(new Option(style, item.LanguageId));
                    }
                }
            }
        }

        private string GetStyleByLanguage(string language)
        {
            var selectLanguageInfos = SelectLanguageInfo.GetSelectLanguageInfos();
            var selectLanguageInfo = selectLanguageInfos.FirstOrDefault(x => x.Id.Equals(language));
            if (selectLanguageInfo == null)
            {
                return null;
            }

            return selectLanguageInfo.Style;
        }
    }
}
