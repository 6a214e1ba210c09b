/*
 * Registers a payment transaction with the remote service for the current order, then stores the
 * returned transaction id on the order and commits it at once.
 */
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.WebReferences;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class InitializePayPalViewStep : ExecuteRelayJobViewStep
    {
        /// <summary>
        /// The enum name of this method, for example PayPal or PayNl, is sent as the payment type.
        /// </summary>
        private readonly HomePaymentMethod method;

        public InitializePayPalViewStep(HomePaymentMethod method)
        {
            this.method = method;
       }

        protected override void OnExecute()
        {
            OrderViewState viewState = ViewNavigator.ViewState;
            Order order = viewState.Order;
            var proxies = ProxyManager.GetProxies();

            // The amount is the order's Price, the description is empty and the customer is
            // identified by the account's replication id.
            string transactionId = proxies.RemoteService
                .RegisterPaymentTransaction(new ValnoRa.DiLand.WebReferences.RemoteServiceProxy.RegisterPaymentTransactionInput()
                {
                    Amount = order.Price,
                    Description = string.Empty,
                    CustomerReplicationId = DiLandApp.Core.AccountAndCustomerInformation.CustomerReplicationId,
                    PaymentType = method.ToString()
                });
            
            order.PaymentTransactionId = transactionId;
            // Committed through the order's own unit of work, so the id is persisted together with
            // the order.
            order.UnitOfWork.CommitChanges();

        }
    }
}
