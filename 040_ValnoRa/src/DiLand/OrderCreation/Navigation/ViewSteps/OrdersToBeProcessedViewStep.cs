/*
 * Shows the list of orders to be processed with the next-view button hidden, and uses a different
 * title key when the IsAlviVik system setting is set.
 */
using System.Windows;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class OrdersToBeProcessedViewStep : OrderViewStep
    {
        public OrdersToBeProcessedViewStep()
        {
            Title = "S_Views_Orders_Title";
            if (DiLandApp.Core.SystemSettings.IsAlviVik)
            { Title = "S_Views_SelectOperation_SavedIDorder"; }
            ForceHideActivateNextViewButton = true;
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new OrdersToBeProcessedView();
        }
    }
}
