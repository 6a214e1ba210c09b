/*
 * Closes the payment system and updates the KIS financials for the current order, displayed only
 * when an order exists and LanleDor support is on. The confirmed flag decides whether the payment
 * system is closed with the amount to refund. Financials are updated when the step is confirmed or
 * the order has cash payments; otherwise an info line is logged.
 */
using ValnoRa.DiLand.Interfaces;
using ValnoRa.DiLand.WindowsApp;
using System;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class CloseKisOrderViewStep : ExecuteRelayJobViewStep
    {
        #region Campi

        private readonly Boolean confirmed = true;

        #endregion

        #region Costruttori

        public CloseKisOrderViewStep(Boolean confirmed)
        {
            this.confirmed = confirmed;
        }

        #endregion
        #region Metodi

        protected override bool Display()
        {
            OrderViewState viewState = ViewNavigator.ViewState;
            return viewState.Order != null && DiLandApp.Core.SystemSettings.SupportsLanleDor;
        }

        protected override void OnExecute()
        {
            try
            {
                OrderViewState viewState = ViewNavigator.ViewState;
                if (confirmed)
                {
                    PaymentSystem paymentSystem = DiLandApp.Core.PaymentSystem;
                    if (paymentSystem != null)
                        paymentSystem.Close(viewState.AmountToRefund);
                }
                // Errors from the financial update go to the LanleDor logger and stop there. The
                // outer handler logs failures from closing the payment and does not rethrow them.
                try
                {
                    if (confirmed || viewState.Order.PaidCashes.Count > 0)
                        DiLandApp.Core.UpdateKisFinancials(viewState.Order.Oid);
                    else
                        Logger.Info("Nessun pagamento effettuato");
                }
                catch (Exception exc)
                {
                    DiLandApp.Core.LanleDorLogger.Error(exc);
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        #endregion
    }
}
