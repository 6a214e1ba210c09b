/*
 * Hosts the composition photo editor as an order step, sharing one controller with the view it
 * creates. When the caller passes no controller, a new composition controller is built. Display
 * returns false in every case, so this step reports itself as not to be shown.
 */
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class AlviVikManualIDEditCompositionPhotosViewStep : OrderViewStep
    {
        readonly EditPhotosViewController controller;

        public AlviVikManualIDEditCompositionPhotosViewStep(EditPhotosViewController controller = null)
        {
            Title = "S_Views_EditCompositionPhotos_Title";

            if (controller == null)
            {
                controller = new EditCompositionPhotosViewController(false);
            }

            this.controller = controller;
        }

        public override bool HasLongInitialization
        {
            get
            {
                return true;
            }
        }

        protected override bool Display()
        {
            return false;
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new EditPhotosView(controller, false);
        }
    }
}
