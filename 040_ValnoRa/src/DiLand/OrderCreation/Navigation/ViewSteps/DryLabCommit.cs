/*
 * Stops the photo loader if one exists and asks each loaded photo item for its order line image.
 * The unit of work is committed even when there is no loader.
 */
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.WindowsApp;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
  internal class DryLabCommit : ExecuteRelayJobViewStep
  {
    protected override void OnExecute()
    {
      OrderViewState v = ViewNavigator.ViewState;

      if (v.PhotoLoader != null)
      {
        v.PhotoLoader.Stop();

        foreach (PhotoItem pi in v.PhotoLoader.Items.FilterByType<PhotoItem>())
          pi.GetOrderLineImage();
      }

      v.UnitOfWork.CommitChanges();
    }

    public DryLabCommit()
    {
    }
  }
}
