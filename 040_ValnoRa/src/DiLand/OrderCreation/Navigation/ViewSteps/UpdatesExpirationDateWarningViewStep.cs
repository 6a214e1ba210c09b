/*
 * Warns at startup that the updates licence has expired or expires within thirty days, and offers
 * choices for what to do next. Display decides visibility from feature flags, system and local
 * settings and a snooze date. GetMessage picks the expired or expiring text, and
 * GetNextOperationItems builds the choices. Most choices store a next-display date in local
 * settings, save them and move the navigator on, so the snooze applies to later startups. The
 * renewal choice checks the connection first, then opens a dialog that can send a renewal email
 * through the remote service.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using ValnoRa.Base;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.OrderCreation.ProcessView;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.WebReferences;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class UpdatesExpirationDateWarningViewStep : NextOperationViewStep
    {
        /// <summary>
        /// Set by the constructor and handed to the base class through ActivateNextViewTimeout.
        /// </summary>
        private readonly TimeSpan activateNextViewTimeout = TimeSpan.Zero;

        public UpdatesExpirationDateWarningViewStep(TimeSpan activateNextViewTimeout)
        {
            Title = "S_Views_UpdatesExpirationDateWarning_Title";
            DisplayButtonBar = false;
            // The next view is reached through the operation items, most of which call
            // ActivateNextView themselves.
            ForceHideActivateNextViewButton = true;
            this.activateNextViewTimeout = activateNextViewTimeout;
        }

        protected override TimeSpan ActivateNextViewTimeout
        {
            get { return activateNextViewTimeout; }
        }

        protected override bool ShowCommonOperations
        {
            get { return false; }
        }

        /// <summary>
        /// Each check can veto the warning, in this order. The date test runs only when every flag
        /// allows it.
        /// </summary>
        protected override bool Display()
        {
            if (!DiLandApp.Core.Features.HasUpdatesExpirationDate)
            {
                return false;
            }
            if (!DiLandApp.Core.SystemSettings.DisplayUpdatesExpirationDateWarning)
            {
                return false;
            }
            if (DiLandApp.Core.LocalSettings.DoNotDisplayUpdatesExpirationDateWarning)
            {
                return false;
            }
            // A next date of tomorrow hides the warning today. On that day the comparison is no
            // longer greater, so the check continues.
            if (DiLandApp.Core.LocalSettings.DisplayUpdatesExpirationDateWarningNextDate > DateTime.Today)
            {
                return false;
            }
            var date = DiLandApp.Core.Features.UpdatesExpirationDate;
            // The limit is now plus 30 days: a date 29 days ahead shows the warning, 31 days ahead
            // does not, and a date already past also shows it.
            if (date < DateTime.Now.AddDays(30))
            {
                return true;
            }
            return false;
        }

        protected override BitmapSource GetImage()
        {
            return GetImageHelper.GetImage("Configuration", "Alert.png", false);
        }

        protected override string GetMessage()
        {
            var date = DiLandApp.Core.Features.UpdatesExpirationDate;
            // The date is compared with the current time rather than today's date, so any moment
            // already past counts as expired.
            if (date < DateTime.Now)
            {
                return LocManager.GetString("S_Views_UpdatesExpirationDateWarning_LicenseExpiredWarning", date.ToShortDateString());
            }
            return LocManager.GetString("S_Views_UpdatesExpirationDateWarning_LicenseExpiringWarning", date.ToShortDateString());
        }

        protected override IEnumerable<NextOperationItem> GetNextOperationItems()
        {
            yield return new NextOperationItem("S_Views_UpdatesExpirationDateWarning_ShowSoftwareUpdates", ShowSoftwareUpdates);
            // Snoozes for one calendar month from today.
            yield return new NextOperationItem("S_Views_UpdatesExpirationDateWarning_DoNotShowFor1Month", () => DoNotShowFor(DateTime.Today.AddMonths(1)));

            // The information choice is offered only when a renewal address is configured, the
            // same condition the dialog's action checks before sending.
            if (DiLandApp.Core.SystemSettings.RenewalEmail.HasContent())
            {
                yield return new NextOperationItem("S_Views_UpdatesExpirationDateWarning_GetMoreInformations", GetMoreInformations);
            }
            // Continue is a one-day snooze, so the warning returns at the next startup on a later
            // day.
            yield return new NextOperationItem("S_Views_UpdatesExpirationDateWarning_Continue", () => DoNotShowFor(DateTime.Today.AddDays(1)));
        }

        void DoNotShowAnymore()
        {
            DiLandApp.Core.LocalSettings.DoNotDisplayUpdatesExpirationDateWarning = true;
            DiLandApp.Core.LocalSettings.Save();

            ViewNavigator.ActivateNextView();
        }

        /// <summary>
        /// Stores the date that Display compares with today, persists it, then leaves the step.
        /// </summary>
        void DoNotShowFor(DateTime nextDate)
        {
            DiLandApp.Core.LocalSettings.DisplayUpdatesExpirationDateWarningNextDate = nextDate;
            DiLandApp.Core.LocalSettings.Save();

            ViewNavigator.ActivateNextView();
        }

        void GetMoreInformations()
        {
            // Without a connection only a message is shown, and the step stays on screen with no
            // snooze recorded.
            if (!NetUtils.CheckForInternetConnection())
            {
                ViewUtils.ShowMessage(View, "S_Messages_CheckForInternetConnection");
                return;
            }

            FrameworkElement content = null;
            Action continueAction = null;

            content = new GetSLUpdatesMoreInformationProcessView();
            continueAction = () =>
                             {
                                 // The one-month snooze is saved before the email attempt, so it
                                 // holds whether or not sending succeeds.
                                 DiLandApp.Core.LocalSettings.DisplayUpdatesExpirationDateWarningNextDate = DateTime.Today.AddMonths(1);
                                 DiLandApp.Core.LocalSettings.Save();

                                 var email = DiLandApp.Core.SystemSettings.RenewalEmail;
                                 if (email.HasContent())
                                 {
                                     // A send failure is shown to the user but does not block the
                                     // move to the next view below.
                                     try
                                     {
                                         SendEmailForRenewal(email);
                                         DialogUtils.ShowInformation(View, LocManager.GetString("S_Views_UpdatesExpirationDateWarning_EmailSent"));
                                     }
                                     catch (Exception ex)
                                     {
                                         DialogUtils.ShowException(View, ex);
                                     }
                                 }

                                 ViewNavigator.ActivateNextView();
                             };

            if (content != null)
            {
                // continueAction runs however the dialog is closed.
                ViewUtils.OpenDialog(View, String.Empty, "S_Views_UpdatesExpirationDateWarning_HelpMessage", content, continueAction, continueAction);
            }            
        }

        void SendEmailForRenewal(string email)
        {
            using (new UnitOfWork())
            {
                var proxies = DiLandApp.Core.GetProxies();
                var stats = DiLandApp.Core.GetStats();
                proxies.RemoteService.SendEmailForRenewal(stats, email);
            }
        }

        void ShowSoftwareUpdates()
        {
            // Raises the WPF New command with the parameter ShowSoftwareUpdates, targeting this
            // view. The step itself does not advance here.
            ApplicationCommands.New.Execute("ShowSoftwareUpdates", View);
        }
    }
}
