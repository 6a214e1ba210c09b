/*
 * Order view step for editing photos that records step number 4 and its description in the shared
 * view state when passed through. It is hidden in event kiosk mode unless editing is allowed
 * there; otherwise the base rules decide. With the PJP setting, it drops the title and button bar
 * and uses its own controller.
 */
using System.Windows;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps {
    internal class EditPhotosViewStep : OrderViewStep {
        public EditPhotosViewStep() {
            Title = "S_Views_EditPhotos_Title";
            ForceHideSelectOtherSocialNetworkAlbumViewButton = false;
        }

        public override bool HasLongInitialization {
            get { return true; }
        }

        public override void PassThrough() {
            base.PassThrough();
            // Set after base.PassThrough, so these values overwrite whatever the base left in the
            // view state.
            ViewNavigator.ViewState.StepNumber = 4;
            ViewNavigator.ViewState.StepDescription = "S_Lanrenex_personalizzazioneOrdine";
        }

        protected override bool Display() {
            var settings = DiLandApp.Core.Settings;
            if (settings.KioskMode == KioskMode.Event && !settings.EventModeAllowEditPhotos) {
                return false;
            }

            return base.Display();
        }

        protected override FrameworkElement GetOrderContent() {
            if (DiLandApp.Core.Settings.PJP) {
                Title = string.Empty;
                DisplayButtonBar = false;
                return new EditPhotosView(new PJPEditPhotosViewController(), true);
            }
            return new EditPhotosView(new OrderEditPhotosViewController(), true);
        }
    }
}
