/*
 * Order step where the user picks the products and frames for imported event photos. Display shows
 * it when either default product of the current event is missing, or when the event allows its
 * defaults to change during acquisitions. PassThrough copies the event's four defaults (a product
 * and a frame each for horizontal and vertical photos) into ImportEventPhotosParams.
 */
using System.Windows;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectEventPhotoProductsAndFramesViewStep : OrderViewStep
    {
        public SelectEventPhotoProductsAndFramesViewStep()
        {
            this.Title = "S_Views_SelectEventPhotoProductsAndFrames_Title";
        }

        public override void PassThrough()
        {
            // The base behaviour runs first, then the import parameters are overwritten with the
            // event defaults.
            base.PassThrough();
            var @event = this.ViewNavigator.ViewState.Event;
            this.ViewNavigator.ViewState.ImportEventPhotosParams.ProductForHorizontalPhotos = @event.DefaultProductForHorizontalPhotos;
            this.ViewNavigator.ViewState.ImportEventPhotosParams.FrameForHorizontalPhotos = @event.DefaultFrameForHorizontalPhotos;
            this.ViewNavigator.ViewState.ImportEventPhotosParams.ProductForVerticalPhotos = @event.DefaultProductForVerticalPhotos;
            this.ViewNavigator.ViewState.ImportEventPhotosParams.FrameForVerticalPhotos = @event.DefaultFrameForVerticalPhotos;
        }

        protected override bool Display()
        {
            var @event = this.ViewNavigator.ViewState.Event;
            // For example, when both default products are set and changes are not allowed, this
            // returns false.
            return @event.DefaultProductForHorizontalPhotos == null || @event.DefaultProductForVerticalPhotos == null || @event.CanChangeDefaultProductsAndFramesDuringPhotoAcquisitions;
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new SelectEventPhotoAcquisitionProductsAndFramesView();
        }


    }
}
