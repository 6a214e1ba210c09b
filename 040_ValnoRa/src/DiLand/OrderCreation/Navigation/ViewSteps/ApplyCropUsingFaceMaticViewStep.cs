using System.Windows;
using ValnoRa.DiLand.OrderCreation.MediaLoading;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Crops each selected photo round the faces ReadFacesViewStep found, by the product's rule
    /// (Product.GetFaceRectToApply: a passport photo's crop of the print's proportions with the
    /// face at its height). Photos with no face, or none the rule fits in, keep their crop.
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
                if (face.IsEmpty)
                {
                    continue;
                }
                Rect crop = ViewNavigator.ViewState.Product.GetFaceRectToApply(item.PixelSize.Width, item.PixelSize.Height, face, ViewNavigator.ViewState.InternationalPassportPhotosParams);
                if (!crop.IsEmpty)
                {
                    item.CropRect = crop;
                }
            }
        }
    }
}
