/*
 * Shown only while a WIA or WPD device still has to be removed, with the cancel order button
 * hidden.
 */
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
  internal class RemoveWiaDeviceViewStep : OrderViewStep
  {
    public RemoveWiaDeviceViewStep()
    {
      Title = "S_Views_RemoveRemovableMedia_Title";
      ForceHideCancelOrderButton = true;
    }

    protected override bool Display()
    {
      return ViewNavigator.ViewState.HasToRemoveWiaDevice || ViewNavigator.ViewState.HasToRemoveWpdDevice;
    }

    protected override FrameworkElement GetOrderContent()
    {
      // The WIA view wins when both flags are set. Both views are built with false.
      if (ViewNavigator.ViewState.HasToRemoveWiaDevice)
        return new WiaDeviceConnectionView(false);
      else
        return new WpdDeviceConnectionView(false);
    }
  }
}
