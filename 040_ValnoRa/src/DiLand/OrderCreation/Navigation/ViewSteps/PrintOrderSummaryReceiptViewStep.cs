/*
 * Prints an order summary receipt for the view state's current order as a relay job step, and adds
 * no display condition of its own.
 */
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class PrintOrderSummaryReceiptViewStep : ExecuteRelayJobViewStep
    {
        #region Metodi

        protected override void OnExecute()
        {
            OrderViewState viewState = ViewNavigator.ViewState;
            DiLandApp.Core.PrintOrderSummaryReceipt(viewState.Order);
        }

        #endregion
    }
}
