/*
 * Opens the order under the key given to the constructor, in directory photo-source mode, and
 * builds an order media group with no line list.
 */
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources;
using System.Linq;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
  internal class InitializeOpenOrderSessionViewStep : ExecuteRelayJobViewStep
  {
    private int orderKey;

    public InitializeOpenOrderSessionViewStep(int k)
    {
      this.orderKey = k;
    }

    protected override void OnExecute()
    {
      OrderViewState v = ViewNavigator.ViewState;

      v.PhotoSourceMode = PhotoSourceMode.Directory;
      v.Order = v.UnitOfWork.GetObjectByKey<Order>(orderKey);
      v.Order.Unprotect();

      // A processed order is swapped for its duplicate so edits go there. An unprocessed order
      // keeps its folder if the order is later cancelled.
      if (v.Order.IsProcessed)
        v.Order = v.Order.Duplicate();
      else
        v.DeleteOrderFolderOnCancelOrder = false;

      v.MediaGroup = new OrderMediaGroup(v.Order, null);
    }
  }
}
