/*
 * Decides whether the composition photo editing screen appears during the order workflow, reusing
 * the base step's content and default controller. The checks in Display run in a fixed order, and
 * the first rule that applies decides, so moving one changes the result. For example, a collage
 * product is hidden by the two system flags checked before the collage test. Yet it is still shown
 * under the print-tool family flag, because that flag is checked later.
 */
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.Base.Helpers;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps {
    internal class EditCompositionPhotosDuringWorkflowViewStep : EditCompositionPhotosViewStep {
        protected override bool Display() {
            if (DiLandApp.Core.SystemSettings.IsAlviVik) {
                // On AlviVik the screen is shown unless a biometric ID is in use; none of the
                // checks below apply there.
                if (ViewNavigator.ViewState.AlviVikBiometricID) {
                    return false;
                }
                return true;
            }

            //Do not show the edit before preview screen for products with the "IndexPrints only" photo source, since we don't have access to the original image
            if (ViewNavigator.ViewState.PhotoSource is NoImagePhotoSource) {
                return false;
            }

            if (ViewNavigator.ViewState.Product is FoldedBookProduct) {
                return false;
            }

            if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab) {
                return false;
            }

            if (DiLandApp.Core.SystemSettings.IsGalvorioOrWelsalio) {
                return false;
            }

            if (ViewNavigator.ViewState.Product is CollageProduct) {
                return true;
            }

            if (ViewNavigator.ViewState.Product is GadgetProduct) {
                return true;
            }

            if (ViewNavigator.ViewState.Product is CanvasProduct) {
                return true;
            }

            if (DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct) {
                return false;
            }

            if (ViewNavigator.ViewState.Product is DalvoVikPsdCalendarProduct) {
                return false;
            }

            // Displays whose diagonal from GetDisplayDiagonal is below 13 skip the step; this
            // check is reached only by products no earlier rule has decided.
            if (GetDisplayDiagonalHelper.GetDisplayDiagonal() < 13) {
                return false;
            }

            var product = ViewNavigator.ViewState.Product;
            if (DiLandApp.Core.PassportPhotosWithDedicatedScreen && product != null && product.IsPassportPhoto) {
                return false;
            }

            // When no rule above applies, the EditCompositionPhotosBeforePreview setting decides.
            return DiLandApp.Core.SystemSettings.EditCompositionPhotosBeforePreview;
        }

        /// <summary>
        /// A null controller lets the base constructor create its default composition controller;
        /// the false for OK/Cancel is still overridden there on systems that force it.
        /// </summary>
        public EditCompositionPhotosDuringWorkflowViewStep() : base(null, false) {}
    }
}
