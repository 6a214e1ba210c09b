/*
 * For event contact sheet orders with numbering enabled, decides whether the order is processed at
 * the end.
 */
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Domain.Products;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SetEventNumberingIndexPrintProcessingViewStep : ExecuteRelayJobViewStep
    {
        protected override bool Display()
        {
            var state = ViewNavigator.ViewState;
            var product = state.Product as EventContactSheetProduct;
            return product != null && product.EventNumberingEnabled;
        }

        protected override void OnExecute()
        {
            var state = ViewNavigator.ViewState;
            var product = state.Product as EventContactSheetProduct;
            if (product != null)
            {
                // With an index to print, the order is processed at the end; without one, it is
                // marked for deletion by Oid instead. Leaving ProcessOrderAtEnd false also hides
                // StartArchiveOnUsbViewStep.
                if (product.PrintIndex)
                {
                    state.ProcessOrderAtEnd = true;
                }
                else
                {
                    state.ProcessOrderAtEnd = false;
                    state.DeleteOrderAtEndOid = state.Order.Oid;
                }
            }
        }
    }
}
