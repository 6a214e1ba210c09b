/*
 * Marks either the whole order or one order line as trashed, then commits the unit of work.
 */
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
  internal class DryLabTrashOrderViewStep : ExecuteRelayJobViewStep
  {
    protected override void OnExecute()
    {
      // With no line key the whole order is trashed; otherwise only that line is.
      if (ViewNavigator.ViewState.OrderLineKey == null)
        ViewNavigator.ViewState.Order.Status = OrderStatus.Trashed;
      else
      {
        // The line is fetched through the same unit of work that the commit below saves.
        var orderLine = ViewNavigator.ViewState.UnitOfWork.GetObjectByKey<OrderLine>(ViewNavigator.ViewState.OrderLineKey);
        orderLine.Status = OrderLineStatus.Trashed;
      }

      ViewNavigator.ViewState.UnitOfWork.CommitChanges();
    }

    public DryLabTrashOrderViewStep()
    {
    }
  }
}
