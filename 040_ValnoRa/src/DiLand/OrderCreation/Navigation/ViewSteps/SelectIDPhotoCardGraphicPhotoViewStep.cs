/*
 * Presents a thumbnail photo picker over the loader's root media for the ID photo card graphic. It
 * uses the Lanrenex view variant on Lanrenex systems and the standard one otherwise.
 */
using System.Windows;
using ValnoRa.Base;
using ValnoRa.Base.Controls;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectIDPhotoCardGraphicPhotoViewStep : OrderViewStep
    {
        public SelectIDPhotoCardGraphicPhotoViewStep()
        {
            Title = "S_Views_SelectPhotos_Title";
        }

        protected override bool Display()
        {
            return true;
        }

        protected override FrameworkElement GetOrderContent()
        {
            var orderViewState = ViewNavigator.ViewState;
            var root_mediaFilter = orderViewState.PhotoLoader.Root;

            // Prepare the view state for the IDPhoto Graphic selection views
            orderViewState.SelectedPhotos.Clear();
            orderViewState.DeselectedPhotos.Clear();

            bool allowSelectAll = false;

            if (DiLandApp.Core.SystemSettings.IsLanrenex)
            {
                // Every range here is built with both bounds set to 1, and select-all is disabled;
                // the Lanrenex view takes one extra range.
                return new LanrenexSelectPhotosView(PhotoPreviewMode.Thumbnail, new Range<int>(1, 1), new Range<int>(1, 1), allowSelectAll, root_mediaFilter);
            }
            else
            {
                return new SelectPhotosView(PhotoPreviewMode.Thumbnail, new Range<int>(1, 1), allowSelectAll, root_mediaFilter);
            }
        }
    }
}
