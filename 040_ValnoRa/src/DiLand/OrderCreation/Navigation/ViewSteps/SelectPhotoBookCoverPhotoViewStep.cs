/*
 * Shows a picker for exactly one photo book cover when the product requires a cover choice. The
 * choices are filtered to the photos selected for the current order line, the selection lists are
 * emptied so the pick starts fresh, and quantity cannot be changed.
 */
using ValnoRa.Base.Controls;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;
using System;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectPhotoBookCoverPhotoViewStep : OrderViewStep
    {
        #region Costruttori

        public SelectPhotoBookCoverPhotoViewStep()
        {
            Title = "S_Views_SelectPhotoBookCoverPhoto_Title";
        }

        #endregion
        #region Metodi

        public override string GetInitialDisplayMessage()
        {
            return "S_Views_SelectPhotoBookCoverPhoto_Title";
        }

        protected override Boolean Display()
        {
            return ViewNavigator.ViewState.Product.RequiresSelectionOfCoverPhoto;
        }

        protected override FrameworkElement GetOrderContent()
        {
            OrderViewState viewState = ViewNavigator.ViewState;
            var filter = new AllSelectedPhotosMediaFilter(viewState.PhotoLoader, viewState.Product, null, viewState.CurrentOrderLineGuid, null);
            // ApplyPhotoBookCoverPhotoViewStep takes the first selected photo as the cover, so
            // emptying the list here leaves the single pick in that place.
            viewState.SelectedPhotos.Clear();
            viewState.DeselectedPhotos.Clear();
            Boolean canChangeQuantity = false;
            // Every range here is 1 to 1, so exactly one photo must be picked; the Lanrenex view
            // takes a second, effective range as well.
            if (DiLandApp.Core.SystemSettings.IsLanrenex)
                return new LanrenexSelectPhotosView(PhotoPreviewMode.Default, new Base.Range<Int32>(1, 1), new Base.Range<Int32>(1, 1), canChangeQuantity, filter, true);
            else
                return new SelectPhotosView(PhotoPreviewMode.Default, new Base.Range<Int32>(1, 1), canChangeQuantity, filter, true);
        }

        #endregion
    }
}
