using System;
using System.Windows;
using ValnoRa.DiLand.OrderCreation.MediaLoading;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Moves the crop of each selected photo, keeping its size, so that it is centred on the faces
    /// ReadFacesViewStep found, as far as the photo allows. Photos with no face keep their crop.
    /// </summary>
    internal class ApplyCropUsingFaceMaticViewStep : ExecuteRelayJobViewStep
    {
        protected override bool Display()
        {
            return ViewNavigator.ViewState.ShowFaceMaticViewSteps;
        }

        protected override void OnExecute()
        {
            foreach (PhotoItem item in ViewNavigator.ViewState.PhotoLoader.GetSelectedItems())
            {
                Rect face = item.FaceRect;
                Rect crop = item.CropRect;
                if (face.IsEmpty || crop.IsEmpty)
                {
                    continue;
                }
                double x = face.X + (face.Width - crop.Width) / 2;
                double y = face.Y + (face.Height - crop.Height) / 2;
                x = Math.Max(0, Math.Min(x, item.PixelSize.Width - crop.Width));
                y = Math.Max(0, Math.Min(y, item.PixelSize.Height - crop.Height));
                item.CropRect = new Rect(x, y, crop.Width, crop.Height);
            }
        }
    }
}
