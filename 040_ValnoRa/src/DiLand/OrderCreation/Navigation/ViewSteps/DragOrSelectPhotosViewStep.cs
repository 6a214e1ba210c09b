/*
 * Shows the step where photos are dragged in or selected, with its title key and a new
 * DragOrSelectPhotosView.
 */
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class DragOrSelectPhotosViewStep : OrderViewStep
    {
        public DragOrSelectPhotosViewStep()
        {
            this.Title = "S_Views_DragOrSelectPhotos_Title";
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new DragOrSelectPhotosView();
        }
    }
}
