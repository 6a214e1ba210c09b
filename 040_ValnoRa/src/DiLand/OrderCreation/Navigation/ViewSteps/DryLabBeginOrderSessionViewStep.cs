/*
 * Loads the order under the view state's key into the view state and unprotects it. It then
 * empties the order's preview images directory before building the media group.
 */
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.WindowsApp;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
  internal class DryLabBeginOrderSessionViewStep : ExecuteRelayJobViewStep
  {
    protected override void OnExecute()
    {
      OrderViewState v = ViewNavigator.ViewState;
      v.Order = v.UnitOfWork.GetObjectByKey<Order>(v.OrderKey);
      v.Order.Unprotect();

      v.Order.PreviewImagesDirectory.SafeDeleteContent();

      // With a line key set, the group covers only that one order line. Otherwise null is passed
      // in place of a line list.
      if (v.OrderLineKey != null)
      {
        var orderLine = v.UnitOfWork.GetObjectByKey<OrderLine>(v.OrderLineKey);
        v.MediaGroup = new OrderMediaGroup(v.Order, new List<OrderLine> { orderLine });
      }
      else
        v.MediaGroup = new OrderMediaGroup(v.Order, null);
    }

    public DryLabBeginOrderSessionViewStep()
    {
    }
  }
}
