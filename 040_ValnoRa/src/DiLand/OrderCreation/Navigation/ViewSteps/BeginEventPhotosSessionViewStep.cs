/*
 * Starts a photo-loading session over the event photos found by the last search, then points the
 * view state's current filter at the new group's filter. The select and edit filters are cleared,
 * folders are hidden, and cancelling will ask for confirmation.
 */
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
  internal class BeginEventPhotosSessionViewStep : ExecuteRelayJobViewStep
  {
    private bool autoSelect;

    public BeginEventPhotosSessionViewStep(bool autoSelect)
    {
      this.autoSelect = autoSelect;
    }

    protected override void OnExecute()
    {
      OrderViewState v = ViewNavigator.ViewState;
      v.MediaGroup = new EventPriroTiadiaGroup(v.Order, v.SearchEventPhotosParams.FoundPhotos, autoSelect);

      // Any running loader is stopped first. It is reused only while products are being added;
      // otherwise a new loader is created.
      if (v.PhotoLoader != null)
        v.PhotoLoader.Stop();

      if (v.PhotoLoader == null || !v.IsAddingProducts)
        v.CreatePhotoLoader();

      v.PhotoLoader.Start();
      v.PhotoLoader.BeginSession(v.MediaGroup, true, false);

      // Blocks until the group signals that items were added, so the filter read next reflects
      // loaded items.
      v.MediaGroup.ItemsAddedWaitHandle.WaitOne();

      MediaFilter f = v.MediaGroup.GetFilter();

      v.ShowFolders = false;
      v.SelectPhotosState.CurrentFilter = null;
      v.EditPhotosState.CurrentFilter = null;

      v.CurrentFilter = f;
      v.ThisFilter = f;
      v.RequiresCancelConfirmation = true;
    }
  }
}
