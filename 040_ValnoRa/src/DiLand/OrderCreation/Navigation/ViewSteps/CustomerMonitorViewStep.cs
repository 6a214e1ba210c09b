/*
 * Shows the customer monitor view as order content and hides the button bar in its constructor.
 */
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
  internal class CustomerMonitorViewStep : OrderViewStep
  {
    public CustomerMonitorViewStep()
    {
      DisplayButtonBar = false;
    }

    protected override FrameworkElement GetOrderContent()
    {
      return new CustomerMonitorView();
    }
  }
}
