/*
 * Start window whose three buttons open modal screens: the language screen opens directly, while
 * the party print and SnapLab screens open only after the password dialog returns true. Button
 * captions come from a translation lookup keyed by section and name.
 */
using System.Globalization;
using System.Windows;
using IXVONO.I18N;

namespace IXVONO.Launchpad
{
    /// <summary>
    /// The start window: opens the language screen, and after the administrator password the
    /// party print and SnapLab mode screens.
    /// </summary>
    public partial class MainWindow : Window, ITranslatable
    {
        public MainWindow()
        {
            InitializeComponent();
            // Captions are set once here from the currently selected language and change only when
            // TranslateMe is called again.
            TranslateMe(SupportedLangs.Instance.SelectedLang.CultureInfo);
        }

        public void TranslateMe(CultureInfo ci)
        {
            btnLanguage.Content = UIConverter.Instance.GetString("MainWindow", "Language", ci);
            btnPartyPrint.Content = UIConverter.Instance.GetString("MainWindow", "PartyPrint", ci);
            btnSnapLab.Content = UIConverter.Instance.GetString("MainWindow", "SnapLab", ci);
        }

        private bool PasswordAccepted()
        {
            // ShowDialog returns a nullable bool, so both false and null count as rejection.
            return new dPassword() { Owner = this }.ShowDialog() == true;
        }

        private void btnLanguage_Click(object sender, RoutedEventArgs e)
        {
            new Language().ShowDialog();
        }

        private void btnPartyPrint_Click(object sender, RoutedEventArgs e)
        {
            if (PasswordAccepted())
                new PartyPrintMode().ShowDialog();
        }

        private void btnSnapLab_Click(object sender, RoutedEventArgs e)
        {
            if (PasswordAccepted())
                new SnapLabMode().ShowDialog();
        }
    }
}
