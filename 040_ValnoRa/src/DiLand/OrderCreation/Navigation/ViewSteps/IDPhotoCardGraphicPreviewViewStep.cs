/*
 * Shows the ID photo card graphic preview view as the order content. The step appears only when
 * the graphic steps are enabled and a graphic has been chosen, the same condition the raw-image
 * rendering step uses.
 */
using System.Windows;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class IDPhotoCardGraphicPreviewViewStep : OrderViewStep
    {
        public IDPhotoCardGraphicPreviewViewStep()
        {
            Title = "S_Views_IDPhotoCardGraphicPreview_Title";
        }

        protected override bool Display()
        {
            var orderViewState = ViewNavigator.ViewState;
            return orderViewState.ShowIDPhotoCardGraphicViewSteps && orderViewState.IDPhotoCardGraphic != null;
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new IDPhotoCardGraphicPreviewView();
        }
    }
}
