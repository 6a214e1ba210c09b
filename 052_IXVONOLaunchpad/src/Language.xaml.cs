/*
 * A WPF window that lets the user choose the launcher's interface language. On construction it
 * labels its own controls in the current default language. Each language button loads the
 * supported-languages XML file, takes the default flag away from whichever entry holds it, and
 * gives it to the entry whose iso_name matches that button's culture code. It then saves the file
 * and restarts the program so the new default is read at startup. The handlers keep no fields; the
 * XML file on disk is the only shared state, and each click reloads it fresh.
 */
using IXVONO.I18N;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Xml;

namespace IXVONO.Launchpad
{
    /// <summary>
    /// Логика взаимодействия для Language.xaml
    /// </summary>
    public partial class Language : Window
    {
        /// <summary>
        /// Builds the window from its XAML and then labels it in the language currently marked as
        /// default, so the window opens in the language already in use rather than the one about to
        /// be chosen.
        /// </summary>
        public Language()
        {
            InitializeComponent();
            // InitializeComponent must run first, because llLanSelection and btnLangExit are
            // created by the generated XAML code. Before that call they are null and TranslateMe
            // would throw.
            TranslateMe(SupportedLangs.Instance.DefaultLang.CultureInfo);
        }

        /// <summary>
        /// Public so other code can relabel an open window in any culture without recreating it. It
        /// sets only the prompt label and the exit button; the language buttons are not touched
        /// here.
        /// </summary>
        public void TranslateMe(CultureInfo ci)
        {
            // Each text is fetched by section "Language" plus a key, for the given culture; the
            // returned string replaces the control's Content as is.
            llLanSelection.Content = UIConverter.Instance.GetString("Language", "SelectLan", ci);
            btnLangExit.Content = UIConverter.Instance.GetString("Language", "Exit", ci);
        }

        /// <summary>
        /// Closes only this window; no language file is read or written on this path, so the
        /// current default stays unchanged.
        /// </summary>
        private void btnLangExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Makes en-US the default language. The same load, rewrite, save and restart sequence is
        /// repeated in every language handler below, differing only in the compared iso_name and in
        /// what is written to the old default's langincluded.
        /// </summary>
        private void btnEnglish_Click(object sender, RoutedEventArgs e)
        {
            // The relative path is resolved against the process's current working directory, not
            // the executable's folder. If the working directory differs, Load throws because the
            // file is not found.
            string xmlPath = "./Res/app_supported_langs.xml";             // path to SUPPORT_LANGS
            XmlDocument xdoc = new XmlDocument();
            // The whole file is parsed into memory before anything changes. A malformed file
            // throws an XmlException here, before any node is touched or saved.
            xdoc.Load(xmlPath);
            List<string> Default = new List<string>();
            List<string> langincluded = new List<string>();
            List<string> isoname = new List<string>();
            // Selects every lang child of the supported_langs root. If the root has another name,
            // the list is empty, nothing changes, and the unchanged document is still saved and
            // the program restarted.
            XmlNodeList tstNodes = xdoc.SelectNodes("/supported_langs/lang");
            foreach (XmlNode o in tstNodes)
            {
                // Each child lookup returns null when a lang element lacks that child. Reading
                // InnerText then throws NullReferenceException partway through, after earlier
                // nodes were already changed in memory; since Save is never reached, the file on
                // disk stays as it was.
                Default = new List<string>() { o["default"].InnerText };
                langincluded = new List<string>() { o["langincluded"].InnerText };
                isoname = new List<string>() { o["iso_name"].InnerText };
                // The comparison below is case-sensitive and ordinal, so a default written as
                // "true" or " True" is not recognised. That entry would keep its flag next to the
                // newly chosen one.
                string myTrue = "True";
                foreach (var r in Default)
                {
                    // Clearing runs before matching within the same node. If English is already
                    // the default, its flag goes to False here and back to True a few lines down,
                    // so re-clicking the current language leaves one default. Worked trace: with
                    // en-US default True and fr-FR default False, clicking English sets en-US to
                    // False, then True again, and leaves fr-FR False.
                    if (r == myTrue)
                    {
                        // The old default entry gives up its default flag here. In this handler it
                        // also gets langincluded set to True.
                        o["default"].InnerText = "False";
                        o["langincluded"].InnerText = "True";
                    }
                }
                // Each list holds exactly one value, so each loop body runs once per node. It acts
                // as a single if test on this node's iso_name.
                foreach (var s in isoname)
                {
                    // The match is exact and case-sensitive. If no entry's iso_name is "en-US",
                    // the old default is still cleared and the saved file ends up with no entry
                    // marked default.
                    if (s == "en-US")
                    {
                        // Setting both flags means the chosen entry is both the default and among
                        // the included languages, whatever they were before.
                        o["default"].InnerText = "True";
                        o["langincluded"].InnerText = "True";
                    }
                }
            }
            // Writes to the same relative path that was loaded, overwriting the file. Formatting
            // and whitespace may be normalised by XmlDocument when saving.
            xdoc.Save("./Res/app_supported_langs.xml");
            // The WinForms Application.Restart starts a new instance of the executable. The file
            // must already be saved at this point so that the new instance reads the updated
            // default.
            System.Windows.Forms.Application.Restart();
            // Ends this WPF application so that only the freshly started instance keeps running.
            // Shutdown does not return control to further logic in this handler.
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Same sequence as the English handler, but for "fr-FR". As there, the entry that loses
        /// its default flag gets langincluded set to True.
        /// </summary>
        private void btnFrench_Click(object sender, RoutedEventArgs e)
        {
            string xmlPath = "./Res/app_supported_langs.xml";             // path to SUPPORT_LANGS
            XmlDocument xdoc = new XmlDocument();
            xdoc.Load(xmlPath);
            List<string> Default = new List<string>();
            List<string> langincluded = new List<string>();
            List<string> isoname = new List<string>();
            XmlNodeList tstNodes = xdoc.SelectNodes("/supported_langs/lang");
            foreach (XmlNode o in tstNodes)
            {
                Default = new List<string>() { o["default"].InnerText };
                langincluded = new List<string>() { o["langincluded"].InnerText };
                isoname = new List<string>() { o["iso_name"].InnerText };
                string myTrue = "True";
                foreach (var r in Default)
                {
                    if (r == myTrue)
                    {
                        o["default"].InnerText = "False";
                        o["langincluded"].InnerText = "True";
                    }
                }
                foreach (var s in isoname)
                {
                    if (s == "fr-FR")
                    {
                        o["default"].InnerText = "True";
                        o["langincluded"].InnerText = "True";
                    }
                }
            }
            xdoc.Save("./Res/app_supported_langs.xml");
            System.Windows.Forms.Application.Restart();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Same sequence for "it-IT". The previous default keeps langincluded True, as in the
        /// English and French handlers.
        /// </summary>
        private void btnItalian_Click(object sender, RoutedEventArgs e)
        {
            string xmlPath = "./Res/app_supported_langs.xml";             // path to SUPPORT_LANGS
            XmlDocument xdoc = new XmlDocument();
            xdoc.Load(xmlPath);
            List<string> Default = new List<string>();
            List<string> langincluded = new List<string>();
            List<string> isoname = new List<string>();
            XmlNodeList tstNodes = xdoc.SelectNodes("/supported_langs/lang");
            foreach (XmlNode o in tstNodes)
            {
                Default = new List<string>() { o["default"].InnerText };
                langincluded = new List<string>() { o["langincluded"].InnerText };
                isoname = new List<string>() { o["iso_name"].InnerText };
                string myTrue = "True";
                foreach (var r in Default)
                {
                    if (r == myTrue)
                    {
                        o["default"].InnerText = "False";
                        o["langincluded"].InnerText = "True";
                    }
                }
                foreach (var s in isoname)
                {
                    if (s == "it-IT")
                    {
                        o["default"].InnerText = "True";
                        o["langincluded"].InnerText = "True";
                    }
                }
            }
            xdoc.Save("./Res/app_supported_langs.xml");
            System.Windows.Forms.Application.Restart();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Same sequence for "de-DE". The previous default is marked with default False and
        /// langincluded True before the German entry takes over.
        /// </summary>
        private void btnGerman_Click(object sender, RoutedEventArgs e)
        {
            string xmlPath = "./Res/app_supported_langs.xml";             // path to SUPPORT_LANGS
            XmlDocument xdoc = new XmlDocument();
            xdoc.Load(xmlPath);
            List<string> Default = new List<string>();
            List<string> langincluded = new List<string>();
            List<string> isoname = new List<string>();
            XmlNodeList tstNodes = xdoc.SelectNodes("/supported_langs/lang");
            foreach (XmlNode o in tstNodes)
            {
                Default = new List<string>() { o["default"].InnerText };
                langincluded = new List<string>() { o["langincluded"].InnerText };
                isoname = new List<string>() { o["iso_name"].InnerText };
                string myTrue = "True";
                foreach (var r in Default)
                {
                    if (r == myTrue)
                    {
                        o["default"].InnerText = "False";
                        o["langincluded"].InnerText = "True";
                    }
                }
                foreach (var s in isoname)
                {
                    if (s == "de-DE")
                    {
                        o["default"].InnerText = "True";
                        o["langincluded"].InnerText = "True";
                    }
                }
            }
            xdoc.Save("./Res/app_supported_langs.xml");
            System.Windows.Forms.Application.Restart();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Same sequence for "es-ES". This handler and every one after it write langincluded False
        /// on the entry losing its default flag.
        /// </summary>
        private void btnSpanish_Click(object sender, RoutedEventArgs e)
        {
            string xmlPath = "./Res/app_supported_langs.xml";             // path to SUPPORT_LANGS
            XmlDocument xdoc = new XmlDocument();
            xdoc.Load(xmlPath);
            List<string> Default = new List<string>();
            List<string> langincluded = new List<string>();
            List<string> isoname = new List<string>();
            XmlNodeList tstNodes = xdoc.SelectNodes("/supported_langs/lang");
            foreach (XmlNode o in tstNodes)
            {
                Default = new List<string>() { o["default"].InnerText };
                langincluded = new List<string>() { o["langincluded"].InnerText };
                isoname = new List<string>() { o["iso_name"].InnerText };
                string myTrue = "True";
                foreach (var r in Default)
                {
                    // Worked trace: with fr-FR default True and es-ES default False, clicking
                    // Spanish leaves fr-FR with default False and langincluded False, and es-ES
                    // with default True and langincluded True.
                    if (r == myTrue)
                    {
                        o["default"].InnerText = "False";
                        // Unlike the four handlers above, the old default is written as not
                        // included here. A matching entry that is also the current default gets
                        // both flags reset to True just below.
                        o["langincluded"].InnerText = "False";
                    }
                }
                foreach (var s in isoname)
                {
                    if (s == "es-ES")
                    {
                        o["default"].InnerText = "True";
                        o["langincluded"].InnerText = "True";
                    }
                }
            }
            xdoc.Save("./Res/app_supported_langs.xml");
            System.Windows.Forms.Application.Restart();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Same sequence for "ca-ES". The previous default is set to default False and langincluded
        /// False.
        /// </summary>
        private void btnCatalanSpain_Click(object sender, RoutedEventArgs e)
        {
            string xmlPath = "./Res/app_supported_langs.xml";             // path to SUPPORT_LANGS
            XmlDocument xdoc = new XmlDocument();
            xdoc.Load(xmlPath);
            List<string> Default = new List<string>();
            List<string> langincluded = new List<string>();
            List<string> isoname = new List<string>();
            XmlNodeList tstNodes = xdoc.SelectNodes("/supported_langs/lang");
            foreach (XmlNode o in tstNodes)
            {
                Default = new List<string>() { o["default"].InnerText };
                langincluded = new List<string>() { o["langincluded"].InnerText };
                isoname = new List<string>() { o["iso_name"].InnerText };
                string myTrue = "True";
                foreach (var r in Default)
                {
                    if (r == myTrue)
                    {
                        o["default"].InnerText = "False";
                        o["langincluded"].InnerText = "False";
                    }
                }
                foreach (var s in isoname)
                {
                    if (s == "ca-ES")
                    {
                        o["default"].InnerText = "True";
                        o["langincluded"].InnerText = "True";
                    }
                }
            }
            xdoc.Save("./Res/app_supported_langs.xml");
            System.Windows.Forms.Application.Restart();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Same sequence for "ru-RU". The former default ends up with both flags False unless it is
        /// the Russian entry itself.
        /// </summary>
        private void btnRussian_Click(object sender, RoutedEventArgs e)
        {
            string xmlPath = "./Res/app_supported_langs.xml";             // path to SUPPORT_LANGS
            XmlDocument xdoc = new XmlDocument();
            xdoc.Load(xmlPath);
            List<string> Default = new List<string>();
            List<string> langincluded = new List<string>();
            List<string> isoname = new List<string>();
            XmlNodeList tstNodes = xdoc.SelectNodes("/supported_langs/lang");
            foreach (XmlNode o in tstNodes)
            {
                Default = new List<string>() { o["default"].InnerText };
                langincluded = new List<string>() { o["langincluded"].InnerText };
                isoname = new List<string>() { o["iso_name"].InnerText };
                string myTrue = "True";
                foreach (var r in Default)
                {
                    if (r == myTrue)
                    {
                        o["default"].InnerText = "False";
                        o["langincluded"].InnerText = "False";
                    }
                }
                foreach (var s in isoname)
                {
                    if (s == "ru-RU")
                    {
                        o["default"].InnerText = "True";
                        o["langincluded"].InnerText = "True";
                    }
                }
            }
            xdoc.Save("./Res/app_supported_langs.xml");
            System.Windows.Forms.Application.Restart();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Same sequence for "el-GR". The previous default is cleared on both flags before the
        /// Greek entry is marked.
        /// </summary>
        private void btnGreek_Click(object sender, RoutedEventArgs e)
        {
            string xmlPath = "./Res/app_supported_langs.xml";             // path to SUPPORT_LANGS
            XmlDocument xdoc = new XmlDocument();
            xdoc.Load(xmlPath);
            List<string> Default = new List<string>();
            List<string> langincluded = new List<string>();
            List<string> isoname = new List<string>();
            XmlNodeList tstNodes = xdoc.SelectNodes("/supported_langs/lang");
            foreach (XmlNode o in tstNodes)
            {
                Default = new List<string>() { o["default"].InnerText };
                langincluded = new List<string>() { o["langincluded"].InnerText };
                isoname = new List<string>() { o["iso_name"].InnerText };
                string myTrue = "True";
                foreach (var r in Default)
                {
                    if (r == myTrue)
                    {
                        o["default"].InnerText = "False";
                        o["langincluded"].InnerText = "False";
                    }
                }
                foreach (var s in isoname)
                {
                    if (s == "el-GR")
                    {
                        o["default"].InnerText = "True";
                        o["langincluded"].InnerText = "True";
                    }
                }
            }
            xdoc.Save("./Res/app_supported_langs.xml");
            System.Windows.Forms.Application.Restart();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Same sequence for "fi-FI". If the file has no fi-FI entry, the save leaves no default at
        /// all, because clearing does not depend on a match.
        /// </summary>
        private void btnFinnish_Click(object sender, RoutedEventArgs e)
        {
            string xmlPath = "./Res/app_supported_langs.xml";             // path to SUPPORT_LANGS
            XmlDocument xdoc = new XmlDocument();
            xdoc.Load(xmlPath);
            List<string> Default = new List<string>();
            List<string> langincluded = new List<string>();
            List<string> isoname = new List<string>();
            XmlNodeList tstNodes = xdoc.SelectNodes("/supported_langs/lang");
            foreach (XmlNode o in tstNodes)
            {
                Default = new List<string>() { o["default"].InnerText };
                langincluded = new List<string>() { o["langincluded"].InnerText };
                isoname = new List<string>() { o["iso_name"].InnerText };
                string myTrue = "True";
                foreach (var r in Default)
                {
                    if (r == myTrue)
                    {
                        o["default"].InnerText = "False";
                        o["langincluded"].InnerText = "False";
                    }
                }
                foreach (var s in isoname)
                {
                    if (s == "fi-FI")
                    {
                        o["default"].InnerText = "True";
                        o["langincluded"].InnerText = "True";
                    }
                }
            }
            xdoc.Save("./Res/app_supported_langs.xml");
            System.Windows.Forms.Application.Restart();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Same sequence for "ja-JP". The flag reset and the match both act on each lang node in
        /// document order within one pass.
        /// </summary>
        private void btnJapanese_Click(object sender, RoutedEventArgs e)
        {
            string xmlPath = "./Res/app_supported_langs.xml";             // path to SUPPORT_LANGS
            XmlDocument xdoc = new XmlDocument();
            xdoc.Load(xmlPath);
            List<string> Default = new List<string>();
            List<string> langincluded = new List<string>();
            List<string> isoname = new List<string>();
            XmlNodeList tstNodes = xdoc.SelectNodes("/supported_langs/lang");
            foreach (XmlNode o in tstNodes)
            {
                Default = new List<string>() { o["default"].InnerText };
                langincluded = new List<string>() { o["langincluded"].InnerText };
                isoname = new List<string>() { o["iso_name"].InnerText };
                string myTrue = "True";
                foreach (var r in Default)
                {
                    if (r == myTrue)
                    {
                        o["default"].InnerText = "False";
                        o["langincluded"].InnerText = "False";
                    }
                }
                foreach (var s in isoname)
                {
                    if (s == "ja-JP")
                    {
                        o["default"].InnerText = "True";
                        o["langincluded"].InnerText = "True";
                    }
                }
            }
            xdoc.Save("./Res/app_supported_langs.xml");
            System.Windows.Forms.Application.Restart();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Same sequence for "cs-CZ". The previous default gets both flags set to False.
        /// </summary>
        private void btnCzech_Click(object sender, RoutedEventArgs e)
        {
            string xmlPath = "./Res/app_supported_langs.xml";             // path to SUPPORT_LANGS
            XmlDocument xdoc = new XmlDocument();
            xdoc.Load(xmlPath);
            List<string> Default = new List<string>();
            List<string> langincluded = new List<string>();
            List<string> isoname = new List<string>();
            XmlNodeList tstNodes = xdoc.SelectNodes("/supported_langs/lang");
            foreach (XmlNode o in tstNodes)
            {
                Default = new List<string>() { o["default"].InnerText };
                langincluded = new List<string>() { o["langincluded"].InnerText };
                isoname = new List<string>() { o["iso_name"].InnerText };
                string myTrue = "True";
                foreach (var r in Default)
                {
                    if (r == myTrue)
                    {
                        o["default"].InnerText = "False";
                        o["langincluded"].InnerText = "False";
                    }
                }
                foreach (var s in isoname)
                {
                    if (s == "cs-CZ")
                    {
                        o["default"].InnerText = "True";
                        o["langincluded"].InnerText = "True";
                    }
                }
            }
            xdoc.Save("./Res/app_supported_langs.xml");
            System.Windows.Forms.Application.Restart();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Same sequence for "hu-HU". The previous default gets both flags set to False, and the
        /// Hungarian entry gets both set to True.
        /// </summary>
        private void btnHungary_Click(object sender, RoutedEventArgs e)
        {
            string xmlPath = "./Res/app_supported_langs.xml";             // path to SUPPORT_LANGS
            XmlDocument xdoc = new XmlDocument();
            xdoc.Load(xmlPath);
            List<string> Default = new List<string>();
            List<string> langincluded = new List<string>();
            List<string> isoname = new List<string>();
            XmlNodeList tstNodes = xdoc.SelectNodes("/supported_langs/lang");
            foreach (XmlNode o in tstNodes)
            {
                Default = new List<string>() { o["default"].InnerText };
                langincluded = new List<string>() { o["langincluded"].InnerText };
                isoname = new List<string>() { o["iso_name"].InnerText };
                string myTrue = "True";
                foreach (var r in Default)
                {
                    if (r == myTrue)
                    {
                        o["default"].InnerText = "False";
                        o["langincluded"].InnerText = "False";
                    }
                }
                foreach (var s in isoname)
                {
                    if (s == "hu-HU")
                    {
                        o["default"].InnerText = "True";
                        o["langincluded"].InnerText = "True";
                    }
                }
            }
            xdoc.Save("./Res/app_supported_langs.xml");
            System.Windows.Forms.Application.Restart();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Same sequence for "ro-RO". If two entries were both marked default beforehand, both are
        /// cleared in this pass.
        /// </summary>
        private void btnRomanian_Click(object sender, RoutedEventArgs e)
        {
            string xmlPath = "./Res/app_supported_langs.xml";             // path to SUPPORT_LANGS
            XmlDocument xdoc = new XmlDocument();
            xdoc.Load(xmlPath);
            List<string> Default = new List<string>();
            List<string> langincluded = new List<string>();
            List<string> isoname = new List<string>();
            XmlNodeList tstNodes = xdoc.SelectNodes("/supported_langs/lang");
            foreach (XmlNode o in tstNodes)
            {
                Default = new List<string>() { o["default"].InnerText };
                langincluded = new List<string>() { o["langincluded"].InnerText };
                isoname = new List<string>() { o["iso_name"].InnerText };
                string myTrue = "True";
                foreach (var r in Default)
                {
                    if (r == myTrue)
                    {
                        o["default"].InnerText = "False";
                        o["langincluded"].InnerText = "False";
                    }
                }
                foreach (var s in isoname)
                {
                    if (s == "ro-RO")
                    {
                        o["default"].InnerText = "True";
                        o["langincluded"].InnerText = "True";
                    }
                }
            }
            xdoc.Save("./Res/app_supported_langs.xml");
            System.Windows.Forms.Application.Restart();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Same sequence for "pt-PT". The comparison code here is the Portuguese culture code,
        /// written exactly as it must appear in iso_name.
        /// </summary>
        private void btnPortugal_Click(object sender, RoutedEventArgs e)
        {
            string xmlPath = "./Res/app_supported_langs.xml";             // path to SUPPORT_LANGS
            XmlDocument xdoc = new XmlDocument();
            xdoc.Load(xmlPath);
            List<string> Default = new List<string>();
            List<string> langincluded = new List<string>();
            List<string> isoname = new List<string>();
            XmlNodeList tstNodes = xdoc.SelectNodes("/supported_langs/lang");
            foreach (XmlNode o in tstNodes)
            {
                Default = new List<string>() { o["default"].InnerText };
                langincluded = new List<string>() { o["langincluded"].InnerText };
                isoname = new List<string>() { o["iso_name"].InnerText };
                string myTrue = "True";
                foreach (var r in Default)
                {
                    if (r == myTrue)
                    {
                        o["default"].InnerText = "False";
                        o["langincluded"].InnerText = "False";
                    }
                }
                foreach (var s in isoname)
                {
                    if (s == "pt-PT")
                    {
                        o["default"].InnerText = "True";
                        o["langincluded"].InnerText = "True";
                    }
                }
            }
            xdoc.Save("./Res/app_supported_langs.xml");
            System.Windows.Forms.Application.Restart();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Same sequence for "pl-PL". The file is rewritten and the program restarted even if
        /// nothing matched.
        /// </summary>
        private void btnPolish_Click(object sender, RoutedEventArgs e)
        {
            string xmlPath = "./Res/app_supported_langs.xml";             // path to SUPPORT_LANGS
            XmlDocument xdoc = new XmlDocument();
            xdoc.Load(xmlPath);
            List<string> Default = new List<string>();
            List<string> langincluded = new List<string>();
            List<string> isoname = new List<string>();
            XmlNodeList tstNodes = xdoc.SelectNodes("/supported_langs/lang");
            foreach (XmlNode o in tstNodes)
            {
                Default = new List<string>() { o["default"].InnerText };
                langincluded = new List<string>() { o["langincluded"].InnerText };
                isoname = new List<string>() { o["iso_name"].InnerText };
                string myTrue = "True";
                foreach (var r in Default)
                {
                    if (r == myTrue)
                    {
                        o["default"].InnerText = "False";
                        o["langincluded"].InnerText = "False";
                    }
                }
                foreach (var s in isoname)
                {
                    if (s == "pl-PL")
                    {
                        o["default"].InnerText = "True";
                        o["langincluded"].InnerText = "True";
                    }
                }
            }
            xdoc.Save("./Res/app_supported_langs.xml");
            System.Windows.Forms.Application.Restart();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Same sequence for "uk-UA". The culture code in the comparison, not the handler's name,
        /// decides which entry becomes default.
        /// </summary>
        private void btnUnranian_Click(object sender, RoutedEventArgs e)
        {
            string xmlPath = "./Res/app_supported_langs.xml";             // path to SUPPORT_LANGS
            XmlDocument xdoc = new XmlDocument();
            xdoc.Load(xmlPath);
            List<string> Default = new List<string>();
            List<string> langincluded = new List<string>();
            List<string> isoname = new List<string>();
            XmlNodeList tstNodes = xdoc.SelectNodes("/supported_langs/lang");
            foreach (XmlNode o in tstNodes)
            {
                Default = new List<string>() { o["default"].InnerText };
                langincluded = new List<string>() { o["langincluded"].InnerText };
                isoname = new List<string>() { o["iso_name"].InnerText };
                string myTrue = "True";
                foreach (var r in Default)
                {
                    if (r == myTrue)
                    {
                        o["default"].InnerText = "False";
                        o["langincluded"].InnerText = "False";
                    }
                }
                foreach (var s in isoname)
                {
                    // The entry is found by its iso_name text alone; its position in the file and
                    // its other children play no part.
                    if (s == "uk-UA")
                    {
                        o["default"].InnerText = "True";
                        o["langincluded"].InnerText = "True";
                    }
                }
            }
            // Saving must come before the restart call below, or the new instance would read the
            // old default.
            xdoc.Save("./Res/app_supported_langs.xml");
            // Starts the new instance while this one is still running. For a short time both
            // processes exist, until the Shutdown call below ends this one.
            System.Windows.Forms.Application.Restart();
            // Ends the current WPF application, which closes this window along with every other
            // window it owns.
            Application.Current.Shutdown();
        }
    }
}
