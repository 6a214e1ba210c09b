/*
 * Loads the order under the view state's key, unprotects it and builds a photos media group from
 * it for the current order. It passes false where the recreate step passes true.
 */
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.WindowsApp;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
  internal class DryLabBeginOrderFromThisPhotosSessionViewStep : ExecuteRelayJobViewStep
  {
    protected override void OnExecute()
    {
      OrderViewState v = ViewNavigator.ViewState;
      Order order = v.UnitOfWork.GetObjectByKey<Order>(v.OrderKey);
      order.Unprotect();
      v.MediaGroup = new OrderPhotosMediaGroup(order, v.Order, false);
    }

    public DryLabBeginOrderFromThisPhotosSessionViewStep()
    {
    }
  }
}
