/*
 * Order view step shown only when the current product requires its cover photo to be edited; each
 * content request builds a new photo editing view.
 */
using System.Windows;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps {
    internal class EditCoverPhotosViewStep : OrderViewStep {
        public EditCoverPhotosViewStep() {
            Title = "S_Views_EditCoverPhotos_Title";
        }

        public override bool HasLongInitialization {
            get { return true; }
        }

        public override string GetInitialDisplayMessage() {
            return "S_Views_EditCoverPhotos_InitialMessage";
        }

        protected override bool Display() {
            var product = ViewNavigator.ViewState.Product;
            return product.RequiresEditOfCoverPhoto;
        }

        protected override FrameworkElement GetOrderContent() {
            // A fresh cover photos controller per call means no editing state carries over between
            // views built by this step.
            return new EditPhotosView(new EditCoverPhotosViewController(), false);
        }
    }
}
