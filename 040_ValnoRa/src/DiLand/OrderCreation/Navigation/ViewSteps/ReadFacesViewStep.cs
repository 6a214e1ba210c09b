using System.Windows;
using ValnoRa.Base;
using ValnoRa.DiLand.OrderCreation.MediaLoading;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Finds the face in each selected photo (the face detection on its reduced copy) and keeps the
    /// box round its feature points, in the photo's pixels, as its FaceRect, round which
    /// ApplyCropUsingFaceMaticViewStep crops the photo. No face found gives an empty box.
    /// </summary>
    internal class ReadFacesViewStep : ExecuteRelayJobViewStep
    {
        protected override bool Display()
        {
            return ViewNavigator.ViewState.ShowFaceMaticViewSteps;
        }

        protected override void OnExecute()
        {
            foreach (PhotoItem item in ViewNavigator.ViewState.PhotoLoader.GetSelectedItems())
            {
                item.DetectBio(false);
                BioResult bio = item.BioResult;
                item.FaceRect = bio == null || !bio.TaskStatusOk || bio.IcaoFaceNotDetected ? Rect.Empty
                    : SizeUtils.GetReducedRect(item.BioReducedSize, new Rect(new Point(bio.FeaturePointsMinX, bio.FeaturePointsMinY), new Point(bio.FeaturePointsMaxX, bio.FeaturePointsMaxY)), item.PixelSize);
            }
        }
    }
}
