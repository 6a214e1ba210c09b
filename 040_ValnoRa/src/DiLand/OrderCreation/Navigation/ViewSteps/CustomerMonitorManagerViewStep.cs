/*
 * Shows the customer monitor manager view as order content, with the button bar hidden from
 * construction on.
 */
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
  internal class CustomerMonitorManagerViewStep : OrderViewStep
  {
    public CustomerMonitorManagerViewStep()
    {
      DisplayButtonBar = false;
    }

    protected override FrameworkElement GetOrderContent()
    {
      return new CustomerMonitorManagerView();
    }
  }
}
