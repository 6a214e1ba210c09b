/*
 * Shows the home order transfer view without a button bar, and only when a new session finds
 * pending transfer orders.
 */
using System.Windows;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class TransferHomeOrdersViewStep : OrderViewStep
    {
        public TransferHomeOrdersViewStep()
        {
            Title = "S_Views_TransferHomeOrders_Title";
            DisplayButtonBar = false; 
        }

        protected override bool Display()
        {
            return DomainHelper.ThereArePendingTrasferOrders(new DevExpress.Xpo.Session());
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new TransferHomeOrdersView();
        }
    }
}
