/*
 * Lets the customer choose how to pay before confirmation: by credit card (locally or on the SL
 * server) or to the operator. Display and GetNextOperationItems follow the same settings tree. On
 * an SL server only the server card switch counts. Elsewhere the order confirmation mode decides,
 * using either the SL-server unlock card mode or local payment support. Each item maps to a
 * private handler that sets the order's payment type, then either advances to the next view or
 * starts a fixed task of view steps.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using DevExpress.Xpo;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using System.Collections;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class SelectProcessConfirmationModeViewStep : NextOperationViewStep
    {
        public SelectProcessConfirmationModeViewStep()
        {
            // The title is empty and the button bar is shown, but the next-view button is forced
            // hidden, so the customer cannot skip ahead with it.
            Title = string.Empty;
            DisplayButtonBar = true;
            ForceHideActivateNextViewButton = true;
        }
        protected override bool ShowCommonOperations { get { return false; } }

        protected override bool AutoForward()
        {
            return true;
        }

        /// <summary>
        /// Any exception while reading the settings is logged, and the step is then not shown.
        /// </summary>
        protected override bool Display()
        {
            try
            {
                var viewState = ViewNavigator.ViewState;
                if (DiLandApp.Core.SystemSettings.IsSLServer)
                {
                    // Permitimos pagar con SumUp siempre en versión Servidor si
                    // el switch está activado
                    if (DiLandApp.Core.Settings.SLServerSupportsCreditCard)
                        return true;
                }
                else
                {
                    if (DiLandApp.Core.Settings.OrderConfirmationMode == OrderConfirmationMode.SLServer)
                    {
                        // Under SL-server confirmation, both the Local and SLServer card modes
                        // show the step, and any other mode hides it.
                        if (DiLandApp.Core.Settings.SLServerUnlockModeSupportsCreditCard == SLServerUnlockModeSupportsCreditCardMode.Local
                            || DiLandApp.Core.Settings.SLServerUnlockModeSupportsCreditCard == SLServerUnlockModeSupportsCreditCardMode.SLServer)
                            return true;
                    }
                    else if (DiLandApp.Core.Settings.SupportsLocalPayment)
                        return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                DiLandApp.Core.Logger.Error(ex);
            }

            return false;
        }

        protected override string GetMessage()
        {
            return "S_Views_SelectProcessConfirmation_Message";
        }

        /// <summary>
        /// This is an iterator, so its body, including the new Session and the order lookup, runs
        /// only when the result is enumerated.
        /// </summary>
        protected override IEnumerable<NextOperationItem> GetNextOperationItems()
        {
            var viewState = ViewNavigator.ViewState;
            // The order is read in a separate Session rather than the view state's unit of work,
            // only to check its server card flag.
            var session = new Session();
            var order = session.GetObjectByKey<Order>(viewState.OrderKey);
            // An order already marked for card payment on the SL server gets only the card item
            // and no operator option.
            if (DiLandApp.Core.SystemSettings.IsSLServer && DiLandApp.Core.Settings.SLServerSupportsCreditCard && order != null && order.PayWithCreditCardOnSLServer)
                yield return new NextOperationItem("S_Texts_PaymentMethod_CreditCard", PayWithCreditCardLocal);
            else
            {
                // Otherwise at most one card item is yielded, always followed by the
                // pay-to-operator item. For example, a non-server system with local payment
                // support yields a local card item and then the operator item.
                if (DiLandApp.Core.SystemSettings.IsSLServer)
                {
                    // Permitimos pagar con SumUp siempre en versión Servidor si
                    // el switch está activado
                    if (DiLandApp.Core.Settings.SLServerSupportsCreditCard)
                        yield return new NextOperationItem("S_Texts_PaymentMethod_CreditCard", PayWithCreditCardLocal);
                }
                else
                {
                    if (DiLandApp.Core.Settings.OrderConfirmationMode == OrderConfirmationMode.SLServer)
                    {
                        // Local mode pays on this machine. SLServer mode only marks the order for
                        // card payment on the server.
                        if (DiLandApp.Core.Settings.SLServerUnlockModeSupportsCreditCard == SLServerUnlockModeSupportsCreditCardMode.Local)
                            yield return new NextOperationItem("S_Texts_PaymentMethod_CreditCard", PayWithCreditCardLocal);
                        else if (DiLandApp.Core.Settings.SLServerUnlockModeSupportsCreditCard == SLServerUnlockModeSupportsCreditCardMode.SLServer)
                            yield return new NextOperationItem("S_Texts_PaymentMethod_CreditCard", PayWithCreditCardOnSLServer);
                    }
                    else if (DiLandApp.Core.Settings.SupportsLocalPayment)
                        yield return new NextOperationItem("S_Texts_PaymentMethod_CreditCard", PayWithCreditCardLocal);
                }
                yield return new NextOperationItem("S_Texts_PaymentMethod_PayToOperator", PayToOperator);
            }
        }
        /// <summary>
        /// Asks a yes/no question and, on Yes only, starts a cancel-order task with reason
        /// Cancelled.
        /// </summary>
        private void Cancel()
        {
            ViewUtils.ShowMessage(View, "S_Messages_CancelOrder", MessageBoxButton.YesNo, result =>
            {
                if ((MessageBoxResult)result == MessageBoxResult.Yes)
                    ViewNavigator.StartTask(new CancelOrderViewTask(CancelOrderReason.Cancelled), true, true);
            });
        }

        /// <summary>
        /// The payment type is set only when an order exists. On an SL server the customer sees a
        /// message, and closing it starts a reset-and-restart-kiosk task. Other systems go to the
        /// next view.
        /// </summary>
        private void PayToOperator()
        {
            var viewNavigator = ViewNavigator;
            if (viewNavigator.ViewState.Order != null)
                viewNavigator.ViewState.Order.PaymentType = "Operator";
            if (DiLandApp.Core.SystemSettings.IsSLServer)
            {
                ViewUtils.ShowMessage(View, "S_Views_ProcessConfirmation_Description", MessageBoxButton.OK, result =>
                {
                    viewNavigator.StartTask(new SimpleViewTask(new OrderResettingViewStep() { }, new RestartKioskOrderViewStep() { }), false, true);
                });
            }
            else
            {
                viewNavigator.ActivateNextView();
            }
        }

        private void PayWithCreditCardLocal()
        {
            var viewNavigator = ViewNavigator;
            var viewState = viewNavigator.ViewState;
            var order = viewState.Order;

            // The order reloaded by key in the view state's unit of work is preferred. The view
            // state's order is used only when the key is null.
            if (viewState.OrderKey != null)
                order = viewState.UnitOfWork.GetObjectByKey<Order>(viewState.OrderKey);

            if (order == null)
                return;

            order.PaymentType = "CreditCard";

            // For example, a Solnovex order priced by its Solnovex total is checked against the
            // card range using that total.
            var price = order.FromSolnovex ? order.SolnovexTotal : order.Price;
            // An out-of-range price shows a message and stops there. The payment type is already
            // set to CreditCard, and the confirmation mode is left unchanged.
            if (!DiLandApp.Core.Settings.IsInCreditCardPriceRange(price))
            {
                ViewUtils.ShowMessage(View, "S_Views_ProcessConfirmation_SumUpPriceOutOfRange", MessageBoxButton.OK);
                return;
            }

            // The chosen mode is stored on the view state before either branch navigates.
            viewState.SelectedOrderConfirmationMode = OrderConfirmationMode.LocalPaymentConfirmation;

            if (DiLandApp.Core.SystemSettings.IsSLServer)
            {
                // On an SL server the rest of the flow is a fixed task. It loads the order, asks
                // for the Stripe payment type and a receipt email, confirms and processes the
                // order, waits for and runs printing, archives to USB, then resets and restarts
                // the kiosk.
                var simpleTask = new SimpleViewTask(new LoadOrderProcessConfirmationViewStep(),
                                                    new AskForStripePaymentTypeViewStep(),
                                                    new StripeEnterReceiptEmailViewStep(),
                                                    new ProcessConfirmationViewStep(),
                                                    new ProcessConfirmationProcessOrderViewStep(),
                                                    new WaitForOrderPrintingViewStep(),
                                                    new OrderPrintingViewStep(false),
                                                    new StartArchiveOnUsbViewStep(),
                                                    new OrderResettingViewStep(),
                                                    new RestartKioskOrderViewStep());
                viewNavigator.StartTask(simpleTask, false, true);
            }
            else
            {
                viewNavigator.ActivateNextView();
            }
        }

        private void PayWithCreditCardOnSLServer()
        {
            var viewNavigator = ViewNavigator;
            var viewState = viewNavigator.ViewState;
            var order = viewState.Order;
            // The flag is set on both the view state and the order. GetNextOperationItems checks
            // the order's flag when it offers only the card item.
            viewState.PayWithCreditCardOnSLServer = true;
            order.PayWithCreditCardOnSLServer = true;
            order.PaymentType = "CreditCard";
            viewNavigator.ActivateNextView();
        }
    }
}
