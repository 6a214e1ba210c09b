/*
 * Asks for an optional receipt email address for a Stripe card payment and stores it in the view
 * state. Display shows the step only for credit-card confirmation with Stripe configured. It
 * decides from the chosen Stripe payment type, or from the enabled settings when none of the three
 * types is chosen. OnInputValue accepts either an empty value or a valid email.
 */
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.WindowsApp;
using System.Windows;
using System.Linq;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class StripeEnterReceiptEmailViewStep : InputValueViewStep
    {
        public StripeEnterReceiptEmailViewStep()
        {
            Title = "S_Views_StripeEnterReceiptEmailViewStep_Title";
        }

        protected override bool Display()
        {
            if (ViewNavigator.ViewState.GetOrderConfirmationMode() == OrderConfirmationMode.ByCreditCard)
            {
                var creditCardPaymentTypes = DiLandApp.Core.Settings.GetCreditCardPaymentTypes().ToList();
                if (creditCardPaymentTypes.Contains(CreditCardPaymentType.Stripe))
                {
                    // An explicitly chosen type decides first: QR and cash skip the step, and
                    // terminal shows it.
                    if (ViewNavigator.ViewState.StripePaymentType == StripePaymentType.QR)
                    {
                        return false;
                    }
                    if (ViewNavigator.ViewState.StripePaymentType == StripePaymentType.Terminal)
                    {
                        return true;
                    }
                    if (ViewNavigator.ViewState.StripePaymentType == StripePaymentType.Cash)
                    {
                        return false;
                    }
                    // With none of the three types chosen, the enabled settings decide in order.
                    // For example, QR on skips the step even if terminal is also on.
                    if (DiLandApp.Core.Settings.StripeQREnabled)
                    {
                        return false;
                    }
                    if (DiLandApp.Core.Settings.StripeTerminalEnabled)
                    {
                        return true;
                    }
                    return DiLandApp.Core.Settings.StripePayWithCash && false;    
                }
            }
            return false;
        }

        protected override string GetDefaultValue()
        {
            return ViewNavigator.ViewState.StripeReceiptEmail;
        }

        protected override string GetHeader()
        {
            return "S_Views_StripeEnterReceiptEmailViewStep_Header";
        }

        protected override bool OnInputValue(DependencyObject owner, string value)
        {
            var orderViewState = ViewNavigator.ViewState;
            // The value is stored before it is validated, so a rejected entry still remains in the
            // view state.
            orderViewState.StripeReceiptEmail = value;
            // Empty input is accepted and leaves the receipt email blank.
            if (!string.IsNullOrEmpty(value))
            {
                if (!CommonUtils.IsValidEmail(value))
                {
                    ViewUtils.DisplayMessage(owner, "S_Views_EndUserInformation_EndUserEmailIsInvalid");
                    return false;
                }

                return true;
            }
            return true;
        }

    }
}
