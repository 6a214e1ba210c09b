/*
 * Order view step that shows the photo editing view for composition photos, driven by a controller
 * the caller passes or one created here. The controller is fixed at construction and handed to
 * every view GetOrderContent builds. With the quick-lab flag set, the back button and the initial
 * message are suppressed.
 */
using System.Windows;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps {
    internal class EditCompositionPhotosViewStep : OrderViewStep {
        private readonly EditPhotosViewController controller;

        public EditCompositionPhotosViewStep(EditPhotosViewController controller = null, bool okCancel = false) {
            Title = "S_Views_EditCompositionPhotos_Title";

            // AlviVik always uses OK and Cancel buttons, whatever the caller passed.
            if (DiLandApp.Core.SystemSettings.IsAlviVik) {
                okCancel = true;
            }

            // With no controller passed in, a composition controller is built from the final
            // okCancel value, which is why the flag override has to come first.
            if (controller == null) {
                controller = new EditCompositionPhotosViewController(okCancel);
            }

            this.controller = controller;
        }

        public override bool HasLongInitialization {
            get { return true; }
        }

        public override bool DisplayGoingBack() {
            if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab) {
                return false;
            }
            return base.DisplayGoingBack();
        }

        public override string GetInitialDisplayMessage() {
            if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab) {
                return null;
            }
            return "S_Views_EditCompositionPhotos_InitialMessage";
        }

        protected override bool Display() {
            // Shown only when the system settings support Lanrenex change photos.
            return DiLandApp.Core.SystemSettings.SupportsLanrenexChangePhotos;
        }

        protected override FrameworkElement GetOrderContent() {
            return new EditPhotosView(controller, false);
        }
    }
}
