/*
 * Shows a data-safety acceptance screen, but only when the data-safety setting is on. It fills a
 * text template with the configured information controller and the number of days before orders
 * are eliminated. The template comes from the first non-empty .txt file found. The search walks a
 * list of directories in priority order and, inside each one, a list of language codes in fallback
 * order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class AcceptDataSafetyViewStepViewStep : OrderViewStep
    {
        public AcceptDataSafetyViewStepViewStep()
        {
            Title = "S_Views_AcceptDataSafety_Title";
            DisplayButtonBar = false;
        }

        protected override bool Display()
        {
            return DiLandApp.Core.Settings.DisplayDataSafety;
        }

        protected override FrameworkElement GetOrderContent()
        {
            var textContent = GetTextContent();

            // Placeholders are replaced literally, so a template without them passes through
            // unchanged.
            textContent = textContent.Replace("{InformationController}", DiLandApp.Core.Settings.DataSafetyInformationController);
            textContent = textContent.Replace("{NumberOfDaysBeforeOrdersElimination}", Library.Domain.Settings.GetSettings(null).NumberOfDaysBeforeOrdersElimination.ToString());

            return new AcceptTermsAndAgreementView(textContent);
        }

        private string GetTextContent()
        {
            var skin = DiLandApp.Core.Settings.Skin;

            // The order of insertion sets the priority: first the Custom subfolder, then the
            // skin's DataSafety folder (only when a skin name is set), then the base DataSafety
            // folder itself.
            var directories = new List<DirectoryInfoEx>();

            directories.Add(DiLandApp.Core.FileSystemEntries.DataSafetyDirectory.GetChildDirectory("Custom"));

            if (StringUtils.HasContent(skin))
            {
                DirectoryInfoEx skinDataSafetyDirectory = new DirectoryInfoEx(Path.Combine(DiLandApp.Core.FileSystemEntries.SkinsDirectory.FullName, skin, "DataSafety"));
                directories.Add(skinDataSafetyDirectory);
            }

            directories.Add(DiLandApp.Core.FileSystemEntries.DataSafetyDirectory);

            // Folders that don't exist are skipped. Every language code is tried in one folder
            // before the next folder, so a default.txt in Custom beats a language file in the skin
            // folder.
            foreach (var directory in directories.Where(x => x.Exists))
            {
                // Only the first two letters of the current language are used, so "de-DE" gives
                // "de". A language string shorter than two characters makes Substring throw.
                string[] finalCodes = { LocManager.CurrentLanguage.Substring(0, 2), "default", "en", "it" };
                foreach (var finalCode in finalCodes)
                {
                    var txtFile = directory.GetChildFile(finalCode + ".txt");
                    if (txtFile.Exists)
                    {
                        var content = txtFile.ReadAllText();

                        if (StringUtils.HasContent(content))
                            return content;
                    }
                }
            }

            // When no file has content, the empty string flows on, and GetOrderContent then builds
            // the view with empty text.
            return String.Empty;
        }
    }
}
