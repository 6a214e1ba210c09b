/*
 * Lets the user choose between a printed ticket and an email receipt when email receipts are
 * enabled in settings. Each option carries a bool that becomes ViewState.SendReceiptByEmail, which
 * the later steps read to decide whether to ask for an address and send the mail. Choosing email
 * also needs an internet connection and an unexpired updates date; if either check fails, a
 * message is shown and the view does not advance.
 */
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using System;
using System.Windows;
using ValnoRa.Base.Utils;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Asks if receipt shall be sent by email
    /// </summary>
    class AskForReceiptTypeViewStep : SelectOptionViewStep
    {
        public AskForReceiptTypeViewStep()
            : base()
        {
            Title = "S_Views_SendReceiptByEmail_ReceiptType_Title";
            DisplayButtonBar = true;
            ForceHideActivateNextViewButton = true;
        }

        #region protected override void AddOptions(Action<Option> add)

        protected override void AddOptions(Action<Option> add)
        {
            add(new Option("ReceiptByTicket", false));
            add(new Option("ReceiptByEmail", true));
        }

        #endregion //protected override void AddOptions(Action<Option> add)

        #region protected override bool Display()

        protected override bool Display()
        {
            return WindowsApp.DiLandApp.Core.Settings.SendReceiptByEmail;
        }

        #endregion //protected override bool Display()

        #region protected override void SelectOption(object argument)

        protected override void SelectOption(object argument)
        {
            // The choice is stored before the checks, so a failed check leaves the flag true while
            // the user stays on this view.
            ViewNavigator.ViewState.SendReceiptByEmail = (bool)argument;

            if (ViewNavigator.ViewState.SendReceiptByEmail)
            {
                if (!NetUtils.CheckForInternetConnection())
                {
                    ViewUtils.ShowMessage(View, "S_Messages_InternetConnectionIsRequired");
                    return;
                }

                // An expiry date equal to today still passes; only a date before today blocks.
                if (DiLandApp.Core.Features.UpdatesExpirationDate < DateTime.Today)
                {
                    ViewUtils.ShowMessage(View, "S_Messages_ActiveUpdatesExpirationDateIsRequired");
                    return;
                }
            }

            ViewNavigator.ActivateNextView();
        }

        #endregion //protected override void SelectOption(object argument)
    }
}
