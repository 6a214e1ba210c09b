/*
 * Applies the product's cover photo strategy to the first selected photo, and its display
 * condition is the product requiring a cover photo choice. With MoveToFirstPosition that photo
 * itself gets position -1. With CloneAndMoveToFirstPosition, selected photos already marked as
 * cover are unmarked, and a copy of the first photo becomes the cover, added both to the photo's
 * parent group and to the photo loader.
 */
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using System;
using System.Linq;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class ApplyPhotoBookCoverPhotoViewStep : ExecuteRelayJobViewStep
    {
        #region Metodi

        protected override Boolean Display()
        {
            return ViewNavigator.ViewState.Product.RequiresSelectionOfCoverPhoto;
        }

        protected override void OnExecute()
        {
            OrderViewState viewState = ViewNavigator.ViewState;
            // With an empty selection the step changes nothing, whatever the strategy.
            PhotoItem first = viewState.SelectedPhotos.FirstOrDefault();
            if (first == null)
                return;
            if (viewState.Product.CoverPhotoStrategy == CoverPhotoStrategy.MoveToFirstPosition)
            {
                first.Position = -1;
            }
            else if (viewState.Product.CoverPhotoStrategy == CoverPhotoStrategy.CloneAndMoveToFirstPosition)
            {
                // Unmarking and deselecting earlier covers first means that running the step again
                // does not leave a previous clone selected alongside the new one.
                foreach (PhotoItem selectedItem in ViewNavigator.ViewState.PhotoLoader.GetSelectedItems())
                {
                    if (selectedItem.IsCoverPhoto)
                    {
                        selectedItem.Selected = false;
                        selectedItem.IsCoverPhoto = false;
                    }
                }
                PhotoItem clonedPhotoItem = first.GetCloned();
                clonedPhotoItem.IsCoverPhoto = true;
                clonedPhotoItem.PreviewMode = first.PreviewMode;
                clonedPhotoItem.Selected = true;
                clonedPhotoItem.IsDisplayed = true;
                // Gets the same position -1 that the MoveToFirstPosition branch gives the original
                // photo.
                clonedPhotoItem.Position = -1;
                first.Parent.Items.Add(clonedPhotoItem);
                ViewNavigator.ViewState.PhotoLoader.AddItem(clonedPhotoItem);
                // An empty size keeps the crop copied from the original; otherwise the clone's
                // crop is fixed to the cover size and reset to fit it.
                Size coverPhotoCropSize = viewState.Product.GetCoverPhotoCropSize();
                if (coverPhotoCropSize.IsEmpty)
                    return;
                clonedPhotoItem.FixedCropSize = coverPhotoCropSize;
                clonedPhotoItem.ResetCrop();
            }
        }

        #endregion
    }
}
