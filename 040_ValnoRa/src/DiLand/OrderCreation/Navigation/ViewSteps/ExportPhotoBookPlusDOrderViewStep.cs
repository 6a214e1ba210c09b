/*
 * Shows the PhotoBookPlusD export view with the button bar but without a next button. It clears
 * navigation history when passed through, and is skipped whenever the order is being saved for
 * later.
 */
using ValnoRa.Base;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    sealed class ExportPhotoBookPlusDOrderViewStep : OrderViewStep
    {
        public ExportPhotoBookPlusDOrderViewStep()
        {
            this.ClearHistoryOnPassThrough = true;
            this.DisplayButtonBar = true;
            this.ForceHideActivateNextViewButton = true;
        }

        protected override bool Display()
        {
            // Saving for later bypasses export entirely; otherwise the step always shows.
            if (this.ViewNavigator.ViewState.IsSavingForLater) return false;


            return true;
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new ExportPhotoBookPlusDOrderView();
        }
    }
}
