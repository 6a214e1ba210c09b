/*
 * Rebuilds the photos media group from the order under the view state's key for the current order,
 * passing true. It then copies that stored order's event id and manual numbering folder onto the
 * current order.
 */
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using System.Linq;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
  internal class RecreateDryLabBeginOrderSessionViewStep : ExecuteRelayJobViewStep
  {
    protected override void OnExecute()
    {
      OrderViewState v = ViewNavigator.ViewState;
      Order order = v.UnitOfWork.GetObjectByKey<Order>(v.OrderKey);
      order.Unprotect();
      v.MediaGroup = new OrderPhotosMediaGroup(order, v.Order, true);

      v.Order.EventId = order.EventId;
      v.Order.EventNumberingManualFolder = order.EventNumberingManualFolder;
    }

    public RecreateDryLabBeginOrderSessionViewStep()
    {
    }
  }
}
