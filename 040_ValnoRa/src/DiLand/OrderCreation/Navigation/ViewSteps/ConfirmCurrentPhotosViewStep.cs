/*
 * On execution, switches the view state into adding-products mode, drops the product and
 * paper-type filters and empties the selected photos.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class ConfirmCurrentPhotosViewStep : ExecuteRelayJobViewStep
    {
        protected override void OnExecute()
        {
            var state = ViewNavigator.ViewState;

            state.IsAddingProducts = true;
            state.FilterByProduct = null;
            state.FilterByPaperType = null;
            state.SelectedPhotos.Clear();
        }
    }
}
