/*
 * Adds each PhotoItem among the photo loader's current items to the view state's selected photos.
 * Loader items of any other media type are filtered out by OfType.
 */
using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectAllPhotosViewStep : ExecuteRelayJobViewStep
    {
        protected override void OnExecute()
        {
            IEnumerable<PhotoItem> photoes = this.ViewNavigator.ViewState.PhotoLoader.Items.OfType<PhotoItem>();
            foreach (var photo in photoes)
                this.ViewNavigator.ViewState.SelectedPhotos.Add(photo);
        }
    }
}
