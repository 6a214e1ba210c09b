/*
 * Offers the Stripe payment choices (QR, terminal and cash) as selectable options and stores the
 * chosen one in the view state before moving on. Display decides whether the step appears from the
 * order's confirmation mode, the UseCreditCard helper and the enabled Stripe settings. AddOptions
 * builds the buttons from those settings, and SelectOption checks the pick against the updates
 * expiration date.
 */
using System;
using System.Linq;
using System.Windows;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class AskForStripePaymentTypeViewStep : SelectOptionViewStep
    {
        public AskForStripePaymentTypeViewStep()
        {
            Title = "S_Views_AskForStripePaymentType_Title";
            DisplayButtonBar = true;
            // The next-view button stays hidden, so the step advances through SelectOption, which
            // calls ActivateNextView after a valid choice.
            ForceHideActivateNextViewButton = true;
        }

        private bool UpdatesExpired
        {
            // The comparison is strictly before today, so an expiration date equal to today still
            // counts as not expired.
            get { return DiLandApp.Core.Features.UpdatesExpirationDate < DateTime.Today; }
        }

        protected override void AddOptions(Action<Option> add)
        {
            if (DiLandApp.Core.Settings.StripeQREnabled)
                add(new Option("StripePaymentQRButtonStyle", StripePaymentType.QR));
            if (DiLandApp.Core.Settings.StripeTerminalEnabled)
                add(new Option("StripePaymentTerminalButtonStyle", StripePaymentType.Terminal));
            // Cash is also added whenever updates have expired, and it is the one type
            // SelectOption still accepts then.
            if (DiLandApp.Core.Settings.StripePayWithCash || UpdatesExpired)
                add(new Option("StripePaymentCashButtonStyle", StripePaymentType.Cash));
        }

        protected override bool Display()
        {
            if (ViewNavigator.ViewState.GetOrderConfirmationMode() == OrderConfirmationMode.ByCreditCard || UseCreditCard())
            {
                var creditCardPaymentTypes = DiLandApp.Core.Settings.GetCreditCardPaymentTypes().ToList();
                if (creditCardPaymentTypes.Contains(CreditCardPaymentType.Stripe))
                {
                    // Counts the enabled kiosk options. For example, QR off, terminal off and cash
                    // on gives 1, so the step shows; all three off gives 0, and the step is
                    // skipped.
                    var numberOfKioskOptions =
                        (DiLandApp.Core.Settings.StripeQREnabled ? 1 : 0) +
                        (DiLandApp.Core.Settings.StripeTerminalEnabled ? 1 : 0) +
                        (DiLandApp.Core.Settings.StripePayWithCash ? 1 : 0);

                    return numberOfKioskOptions > 0;
                }
            }

            return false;
        }

        protected override void SelectOption(object argument)
        {
            // Choosing QR or terminal with expired updates shows a message and returns without
            // storing the choice or advancing, so the user stays on this step.
            if (new[] {StripePaymentType.QR, StripePaymentType.Terminal}.Contains((StripePaymentType) argument) &&
                UpdatesExpired)
            {
                ViewUtils.ShowMessage(View, "S_Messages_StripeActiveUpdatesExpirationDateIsRequired",
                    MessageBoxButton.OK);
                return;
            }

            ViewNavigator.ViewState.StripePaymentType = (StripePaymentType) argument;
            ViewNavigator.ActivateNextView();
        }

        /// <summary>
        /// Card payment is used only on an SL server that supports cards, for an unpaid
        /// Print&amp;GO order or a SelvaLor order paid through the online store.
        /// </summary>
        private bool UseCreditCard()
        {
            var orderViewState = ViewNavigator.ViewState;

            //From Print&GO ?
            var solnovexPaymentOption= // From Print&GO
                orderViewState.Order.FromSolnovex && !orderViewState.Order.SolnovexPaid;

            //From SelvaLor
            var homePaymentMethodOnlineAndSelvaLor =// From SelvaLor POs  
                orderViewState.Order.IsFromSelvaLor && orderViewState.Order.HomePaymentMethod == HomePaymentMethod.CreditCard;

            // Both server conditions must hold; otherwise this returns false whatever the order's
            // origin.
            if (DiLandApp.Core.SystemSettings.IsSLServer && DiLandApp.Core.Settings.SLServerSupportsCreditCard)
            {                
                if (solnovexPaymentOption || homePaymentMethodOnlineAndSelvaLor)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
