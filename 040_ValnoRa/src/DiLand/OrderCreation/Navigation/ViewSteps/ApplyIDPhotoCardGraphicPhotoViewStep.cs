/*
 * Moves the ID photo card graphic frame name onto one photo. Every selected loader item that
 * carries the current name loses it. The first photo in the view state's selection then gets it,
 * after Copy and GenerateReducedFile run on that photo. Clearing comes first so the new holder is
 * not cleared again.
 */
using System.Linq;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class ApplyIDPhotoCardGraphicPhotoViewStep : ExecuteRelayJobViewStep
    {
        protected override void OnExecute()
        {
            var orderViewState = ViewNavigator.ViewState;

            //Clear IDPHotoCardGraphicFrames
            foreach (PhotoItem photoItem in orderViewState.PhotoLoader.GetSelectedItems())
            {
                if (photoItem.IDPhotoCardGraphicFrameName == orderViewState.IDPhotoCardGraphicFrameName)
                {
                    photoItem.IDPhotoCardGraphicFrameName = null;
                }
            }

            //Applyng IDPhotoCard ImageFrame
            var ImageFramePhotoCardGraphic = orderViewState.SelectedPhotos.FirstOrDefault();
            // An empty selection leaves the name cleared everywhere and assigned to no photo.
            if(ImageFramePhotoCardGraphic != null)
            {
                ImageFramePhotoCardGraphic.Copy();
                ImageFramePhotoCardGraphic.GenerateReducedFile();
                ImageFramePhotoCardGraphic.IDPhotoCardGraphicFrameName = orderViewState.IDPhotoCardGraphicFrameName;
            }
        }
    }
}
