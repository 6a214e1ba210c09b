/*
 * Decides whether the order needs a confirmation screen before processing, and which screen to
 * show. The choices are a card payment view (Stripe QR, terminal or cash, SumUp, or a
 * no-card-types view) and the password process confirmation view. Display weighs system type,
 * confirmation mode, forced card use, operators, payment mode, password and price rules.
 * GetTimeoutDueTime gives card payments ten minutes. UseCreditCard feeds both Display and
 * GetOrderContent, so a forced card case takes the payment path in both.
 */
using System;
using System.Linq;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.Base;
using ValnoRa.DiLand.OrderCreation.Helpers;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using System.Windows.Controls;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class ProcessConfirmationViewStep : OrderViewStep
    {
        public ProcessConfirmationViewStep()
        {
            // Passing through this step clears the navigation history. The button bar is hidden
            // and the next-view button is forced hidden.
            ClearHistoryOnPassThrough = true;
            Title = "S_Views_ProcessConfirmation_Title";
            DisplayButtonBar = false;
            ForceHideActivateNextViewButton = true;
        }

        /// <summary>
        /// The order number, InProgress status and commit happen when the step is initialized,
        /// before Display or GetOrderContent are consulted here.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            var viewState = ViewNavigator.ViewState;
            var order = viewState.Order;
            order.GenerateOrderNumberAndInfo();
            order.Status = OrderStatus.InProgress;
            viewState.UnitOfWork.CommitChanges();
        }

        protected override bool Display()
        {
            // AlviVik systems never show this step, whatever the other settings say.
            if (DiLandApp.Core.SystemSettings.IsAlviVik)
                return false;

            var settings = DiLandApp.Core.Settings;
            var viewState = ViewNavigator.ViewState;
            var orderConfirmationMode = viewState.GetOrderConfirmationMode();
            var orderSummary = OrderSummaryHelper.GetOrderSummary(viewState, false);

            // A forced card case overrides whatever confirmation mode the view state reports.
            if (UseCreditCard())
                orderConfirmationMode = OrderConfirmationMode.LocalPaymentConfirmation;

            if (orderConfirmationMode == OrderConfirmationMode.LocalPaymentConfirmation)
            {
                // On an SL server a card payment confirmation always shows. Elsewhere it shows
                // only if the price is within the card price range.
                if (DiLandApp.Core.SystemSettings.IsSLServer)
                    return true;

                // Example: a Solnovex order with a summary price of 12 and a Solnovex total of 20
                // is checked against the range using 20.
                decimal priceToCheck= orderSummary.Price;                
                // Solnovex orders are checked against their Solnovex total, not the summary price.
                if (viewState.Order.FromSolnovex)
                    priceToCheck = viewState.Order.SolnovexTotal;

                return settings.IsInCreditCardPriceRange(priceToCheck);
            }

            // When operators exist the step shows before any password check, so an empty password
            // does not hide it in that case.
            if (OrderOperator.ThereAreOperators())
                return true;

            // Payment mode also shows the step regardless of the password.
            if (orderConfirmationMode == OrderConfirmationMode.Payment)
                return true;

            // With no password configured, only the cases above can show the step.
            if (string.IsNullOrEmpty(settings.ProcessConfirmationPassword))
                return false;

            var requiresProcessConfirmationOnPriceOrAbove = settings.RequiresProcessConfirmationOnPriceOrAbove;
            // A threshold of 0 or less disables this rule. With a threshold of 50, a price of 50
            // or more shows the step and 49.99 does not.
            if (requiresProcessConfirmationOnPriceOrAbove > 0 && orderSummary.Price >= settings.RequiresProcessConfirmationOnPriceOrAbove)
                return true;

            // One line routed to a local printer is enough to show the step. Lines without an
            // output channel are skipped.
            if (settings.RequiresProcessConfirmationOnLocalPrinters && ViewNavigator.ViewState.Order != null)
            {
                foreach (var orderLine in ViewNavigator.ViewState.Order.Lines)
                {
                    if (orderLine.OutputProfileChannel != null && orderLine.OutputProfileChannel.OutputProfile.IsLocalPrinter)
                        return true;
                }
            }
            return false;
        }

        protected override FrameworkElement GetOrderContent()
        {
            // Card content is used for local payment confirmation mode or forced card use. Every
            // other case gets the password confirmation view.
            if (ViewNavigator.ViewState.GetOrderConfirmationMode() == OrderConfirmationMode.LocalPaymentConfirmation || UseCreditCard())
            {
                var payTypes = DiLandApp.Core.Settings.GetCreditCardPaymentTypes().ToList();
                // Stripe takes precedence over SumUp when both payment types are configured.
                if (payTypes.Contains(CreditCardPaymentType.Stripe))
                {
                    // An explicitly chosen Stripe payment type wins. Otherwise the first enabled
                    // setting is used, in the order QR, terminal, cash.
                    if (ViewNavigator.ViewState.StripePaymentType == StripePaymentType.QR)
                        return new StripeProcessConfirmationView();

                    if (ViewNavigator.ViewState.StripePaymentType == StripePaymentType.Terminal)
                        return new StripeTerminalProcessConfirmationView();

                    if (ViewNavigator.ViewState.StripePaymentType == StripePaymentType.Cash)
                        return new StripeCashConfirmationView();

                    if (DiLandApp.Core.Settings.StripeQREnabled)
                        return new StripeProcessConfirmationView();

                    if (DiLandApp.Core.Settings.StripeTerminalEnabled)
                        return new StripeTerminalProcessConfirmationView();

                    if (DiLandApp.Core.Settings.StripePayWithCash)
                        return new StripeCashConfirmationView();

                    // This should not happen since at least one option has to be enter
                    return new StripeCashConfirmationView();
                }
                else if (payTypes.Contains(CreditCardPaymentType.SumUp))
                    return new SumUpProcessConfirmationView();
                else
                    return new NoCreditCardTypesAvailableConfirmationView();
            }
            else
                return new ProcessConfirmationView();
        }

        /// <summary>
        /// Local payment confirmation always allows 10 minutes. Otherwise the configured minutes
        /// are used if above 0, else TimeSpan.Zero.
        /// </summary>
        protected override TimeSpan GetTimeoutDueTime()
        {
            if (ViewNavigator.ViewState.GetOrderConfirmationMode() == OrderConfirmationMode.LocalPaymentConfirmation)
                return TimeSpan.FromMinutes(10);
            
            if (DiLandApp.Core.Settings.ProcessConfirmationTimeoutInMinutes > 0)
                return TimeSpan.FromMinutes(DiLandApp.Core.Settings.ProcessConfirmationTimeoutInMinutes);
            
            return TimeSpan.Zero;
        }

        /// <summary>
        /// True only on a card-enabled server, for an unpaid Solnovex order or a SelvaLor order paid
        /// at home by card.
        /// </summary>
        private bool UseCreditCard()
        {
            var viewState = ViewNavigator.ViewState;
            // An unpaid Solnovex order and a SelvaLor order with home payment by card are the two
            // order cases that can force card payment.
            var createCreditCardPayment = viewState.Order.FromSolnovex && !viewState.Order.SolnovexPaid;
            var isFromSelvaLor = viewState.Order.IsFromSelvaLor && viewState.Order.HomePaymentMethod == HomePaymentMethod.CreditCard;
            if (DiLandApp.Core.SystemSettings.IsSLServer && DiLandApp.Core.Settings.SLServerSupportsCreditCard)
            {
                if (createCreditCardPayment || isFromSelvaLor)
                    return true;
            }

            return false;
        }
    }
}
