/*
 * Shows a full-control zoom view over a sequence of photos, starting at a given index, with
 * selection optionally enabled.
 */
using System.Collections.Generic;
using System.Windows;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class PhotoZoomViewStep : FullControlViewStep
    {
        /// <summary>
        /// With the default of 0 the zoom opens on the first photo. The value is passed to
        /// PhotoZoomView as given.
        /// </summary>
        private readonly int currentPhotoIndex;
        private readonly IEnumerable<PhotoItem> photos;
        private readonly bool selectionEnabled;

        public PhotoZoomViewStep(IEnumerable<PhotoItem> photos, int currentPhotoIndex = 0, bool selectionEnabled = false)
        {
            this.photos = photos;
            this.currentPhotoIndex = currentPhotoIndex;
            this.selectionEnabled = selectionEnabled;
        }

        /// <summary>
        /// HasLongInitialization is always true for this step, because building the zoom view over
        /// the photo set is reported as slow.
        /// </summary>
        public override bool HasLongInitialization
        {
            get { return true; }
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new PhotoZoomView(photos, currentPhotoIndex, selectionEnabled);
        }
    }
}
