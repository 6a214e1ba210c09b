/*
 * Offers event photo selection from one photo upward, but only when the loader holds more than one
 * photo. With one photo or none, Display adds those photos to the selection itself and skips the
 * view.
 */
using ValnoRa.Base.Controls;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using System.Linq;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class SelectEventPhotosViewStep : OrderViewStep
    {
        #region Campi

        private readonly PhotoPreviewMode previewMode;

        #endregion

        #region Costruttori

        public SelectEventPhotosViewStep(PhotoPreviewMode previewMode = PhotoPreviewMode.Default)
        {
            Title = "S_Views_SelectPhotos_Title";
            this.previewMode = previewMode;
        }

        #endregion

        #region Metodi

        protected override bool Display()
        {
            // Only PhotoItem entries count; any other loader item is ignored.
            var photos = ViewNavigator.ViewState.PhotoLoader.Items.Where(x => x is PhotoItem).Cast<PhotoItem>().ToList();
            if (photos.Count > 1)
                return true;
            foreach (var photo in photos)
                ViewNavigator.ViewState.SelectedPhotos.Add(photo);
            return false;
        }

        protected override FrameworkElement GetOrderContent()
        {
            // The range 1 to Int32.MaxValue means at least one photo with no upper limit, and no
            // filter is passed.
            return new SelectPhotosView(previewMode, new Base.Range<int>(1, int.MaxValue), false, null, false);
        }

        #endregion
    }
}
