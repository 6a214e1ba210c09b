/*
 * Sets Quantity to 1 on every selected and every deselected photo item, marking the selected ones
 * Selected and the deselected ones not. No product is assigned.
 */
using ValnoRa.Base.WindowsApp.Navigation;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SetProductToSelectedEventPhotosViewStep : ExecuteRelayJobViewStep
    {
        protected override void OnExecute()
        {
            foreach (MediaLoading.PhotoItem photoItem in this.ViewNavigator.ViewState.SelectedPhotos)
            {
                photoItem.Quantity = 1;
                photoItem.Selected = true;
            }

            foreach (MediaLoading.PhotoItem photo in this.ViewNavigator.ViewState.DeselectedPhotos)
            {
                photo.Quantity = 1;
                photo.Selected = false;
            }
        }
    }
}
