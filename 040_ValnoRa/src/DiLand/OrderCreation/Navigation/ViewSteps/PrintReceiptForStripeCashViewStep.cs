using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// An order left to be paid in cash at the counter (Stripe cash, pay later) gets the receipt
    /// with its unlock barcode before the kiosk resets.
    /// </summary>
    internal class PrintReceiptForStripeCashViewStep : ExecuteRelayJobViewStep
    {
        protected override bool Display()
        {
            Order order = ViewNavigator.ViewState.Order;
            return order != null && order.Status == OrderStatus.Pending && DiLandApp.Core.Settings.StripePayWithCash;
        }

        protected override void OnExecute()
        {
            DiLandApp.Core.PrintOrderProcessUnlockBarcodeReceipt(ViewNavigator.ViewState.Order);
        }
    }
}
