/*
 * Assigns the current product to every photo in the composition list, marks each selected, and
 * numbers their positions in list order.
 */
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class SetProductToPhotosForComposition : ExecuteRelayJobViewStep
    {
        public SetProductToPhotosForComposition()
        {
        }

        protected override void OnExecute()
        {
            int position = 0;
            foreach (PhotoItem photo in ViewNavigator.ViewState.PhotosForComposition)
            {
                photo.Product = ViewNavigator.ViewState.Product;
                photo.Selected = true;
                // Post-increment numbers positions from 0: three photos get 0, 1 and 2.
                photo.Position = position++;
            }
        }
    }
}
