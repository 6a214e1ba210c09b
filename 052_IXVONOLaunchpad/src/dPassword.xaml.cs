/*
 * WPF dialog that checks typed input against the AdministratorPassword setting, setting
 * DialogResult true on a match and false on cancel. The constructor translates the labels, loads
 * the password and, only when one is set, starts a one-second DispatcherTimer. Each tick counts
 * down from the LoginTimeout setting; mouse movement resets the count, and dropping below zero
 * closes the window. Window_Closing stops and detaches the timer so no tick runs after the window
 * closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Reflection;
using IXVONO.I18N;
using System.Globalization;
using log4net;

namespace IXVONO.Launchpad
{
    public partial class dPassword : Window, ITranslatable
    {
        private DispatcherTimer timer;
        /// <summary>
        /// Seconds left before the dialog closes itself; the timer lowers it by one per tick.
        /// </summary>
        private int counter = Settings.Instance.GetInt("LoginTimeout");
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Stays empty when Settings lacks AdministratorPassword, and then the constructor starts
        /// no timeout timer.
        /// </summary>
        private string SystemPassword = string.Empty;

        public dPassword()
        {
            this.InitializeComponent();
            this.ErrorMessage.Visibility = Visibility.Hidden;
            this.TranslateMe(SupportedLangs.Instance.SelectedLang.CultureInfo);
            this.getSystemPassword();
            if(!string.IsNullOrEmpty(this.SystemPassword))
                this.InitTimer();
        }

        private void InitTimer()
        {
            log.Info("Timeout Timer started");
            // Background priority lets ticks wait behind input and rendering on the UI thread.
            this.timer = new DispatcherTimer(System.Windows.Threading.DispatcherPriority.Background);
            this.timer.Interval = TimeSpan.FromMilliseconds(1000.0);
            this.timer.Tick += new EventHandler(this.timer_Tick);
            this.timer.Start();
        }

        private void getSystemPassword()
        {
            log.Info("Getting System Password: Start");
            if (Settings.Instance.ContainsKey("AdministratorPassword"))
            {
                this.SystemPassword = Settings.Instance["AdministratorPassword"].ToString();
                log.Info("Using Launchpad Password");
            }
            else
                log.Error("No Password Found");
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.Password.Input == this.SystemPassword)
            {
                log.Info("Admin Password Accepted");
                this.DialogResult = true;
            }
            else
            {
                log.Info("Invalid Admin Password");
                this.ErrorMessage.Visibility = Visibility.Visible;
                // Clearing the input keeps the dialog open for another try; the error label stays
                // visible from then on.
                Password.Input = "";
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            log.Info("Canceled");
            this.DialogResult = false;
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            this.counter--;
            // The check is below zero, not at zero, so with a LoginTimeout of 30 and no mouse
            // movement the window closes on the 31st tick.
            if (this.counter < 0)
            {
                log.Info("Dialog Timed Out");
                this.timer.Stop();
                this.Close();
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            log.Info("Password Dialog Closing Started");
            if (this.timer != null)
            {
                this.timer.Stop();
                log.Info("Timeout Timer stopped");
                this.timer.Tick -= new EventHandler(this.timer_Tick);
                this.timer = null;
                log.Info("Timeout Timer disabled");
            }
            log.Info("Password Dialog Closing Completed");
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            // Any mouse movement over the window restarts the full timeout.
            this.counter = Settings.Instance.GetInt("LoginTimeout");
        }

        public void TranslateMe(CultureInfo ci)
        {
            // Each control is checked for null, so a missing element skips only its own text.
            if (ScreenTitle != null)
                ScreenTitle.Text = UIConverter.Instance.GetString("dPassword", "EnterPassword", ci);
            if (OKButton != null)
                OKButton.Content = UIConverter.Instance.GetString("GenericText", "Okay", ci);
            if (CancelButton != null)
                CancelButton.Content = UIConverter.Instance.GetString("GenericText", "Cancel", ci);
            if (ErrorMessage != null)
                ErrorMessage.Content = UIConverter.Instance.GetString("dPassword", "IncorrectPassword", ci);
        }
    }
}
